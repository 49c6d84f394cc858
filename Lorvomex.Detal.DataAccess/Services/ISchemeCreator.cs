/*
 * Declares a single parameterless Create operation for schemes.
 */
using Lorvomex.Detal.DataAccess.Providers;

namespace Lorvomex.Detal.DataAccess.Services
{
    public interface ISchemeCreator
    {
        void Create();
    }
}
