/*
 * Declares running the module installation asynchronously and marking it as installed.
 */
namespace Lorvomex.Detal.DataAccess.Services
{
    public interface ISqlModulesInstaller
    {
        Task Install();
        void MarkAsInstalled();
    }
}
