/*
 * Loads and saves label printer settings as a single LabelPrinterSettingsModel.
 */
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces;
public interface ILabelPrinterConfigurationService
{
    Task<LabelPrinterSettingsModel> GetConfigurationAsync();
    Task SaveConfigurationAsync(LabelPrinterSettingsModel model);
}
