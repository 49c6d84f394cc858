/*
 * Maps a file name to either a local path or a cache path.
 */
namespace Lorvomex.Detal.Common.Infrastructure.Interfaces;
public interface IFileAccessService
{
    string GetLocalFilePath(string filename);
    string GetCacheFilePath(string filename);
}
