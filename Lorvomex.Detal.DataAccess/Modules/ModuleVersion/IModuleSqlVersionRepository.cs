/*
 * Reads and stores a module's installed database version, keyed by the module Guid.
 */
namespace Lorvomex.Detal.DataAccess.Modules.ModuleVersion
{
    public interface IModuleSqlVersionRepository
    {
        int RetrieveVersionByGuid(Guid guid);
        void SaveDbVersion(Guid guid, int version, string description);
    }
}
