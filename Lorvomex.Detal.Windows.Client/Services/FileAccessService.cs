/*
 * Maps file names to full paths: local files go under the current working directory, cache files
 * under the user's temp folder.
 */
using Lorvomex.Detal.Common.Infrastructure.Interfaces;

namespace Lorvomex.Detal.Windows.Client.Services;

public class FileAccessService : IFileAccessService
{
    public string GetLocalFilePath(string filename)
    {
        return Path.Combine(Environment.CurrentDirectory, filename);
    }

    public string GetCacheFilePath(string filename)
    {
        return Path.Combine(Path.GetTempPath(), filename);
    }
}
