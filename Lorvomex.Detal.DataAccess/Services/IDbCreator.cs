/*
 * Declares the asynchronous installation of one SQL module definition.
 */
using Lorvomex.Detal.DataAccess.Definitions;

namespace Lorvomex.Detal.DataAccess.Services
{
    public interface IDbCreator
    {
        Task InstallSqlModule(ISqlModuleDefinition module);
    }
}
