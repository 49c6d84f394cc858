/*
 * Abstracts platform-dependent actions, currently opening a URI in the default browser.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Interfaces
{
    public interface IEnvironmentSpecificAction
    {
        void OpenDefaultBrowser(string uri);
    }
}
