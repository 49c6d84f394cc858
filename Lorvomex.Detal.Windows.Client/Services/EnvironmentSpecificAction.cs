/*
 * Opens only absolute http or https addresses by starting explorer with the normalized URI; any
 * other input returns silently.
 */
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using System.Diagnostics;

namespace Lorvomex.Detal.Windows.Client.Services;

public class EnvironmentSpecificAction : IEnvironmentSpecificAction
{
    public void OpenDefaultBrowser(string uri)
    {
        if (!Uri.TryCreate(uri, UriKind.Absolute, out var parsed)
            || (parsed.Scheme != Uri.UriSchemeHttp && parsed.Scheme != Uri.UriSchemeHttps))
        {
            return;
        }

        Process.Start("explorer", parsed.AbsoluteUri);
    }
}
