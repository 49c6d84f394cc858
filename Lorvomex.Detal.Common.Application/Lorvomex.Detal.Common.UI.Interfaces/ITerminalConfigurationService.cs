/*
 * Loads and saves payment terminal settings as one POSSettingsModel.
 */
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.UI.Interfaces;
public interface ITerminalConfigurationService
{
    Task<POSSettingsModel> GetTerminalConfigurationAsync();
    Task SaveTerminalConfigurationAsync(POSSettingsModel model);
}
