/*
 * Declares one asynchronous lookup that returns the non-VAT position setting as an enum value.
 */
using System.Threading.Tasks;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Common.Repositories
{
    public interface ICommonRepository
    {
        Task<LorvomexEnums.NonVatPositionSettings> RetrieveNonVatPositionSettings();
    }
}
