/*
 * Contract for loading and saving the fiscal printer settings model asynchronously.
 */
using System.Threading.Tasks;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IFiscalPrinterConfigurationService
    {
        Task<FiscalPrinterSettingsModel> GetConfigurationAsync();

        Task SaveConfigurationAsync(FiscalPrinterSettingsModel model);
    }
}
