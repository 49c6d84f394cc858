/*
 * Reads and stores scale settings asynchronously as one ScaleSettingsModel.
 */
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.Application.Interfaces;
public interface IScaleConfigurationService
{
    Task<ScaleSettingsModel> GetScaleConfigurationAsync();
    Task SaveScaleConfigurationAsync(ScaleSettingsModel model);
}
