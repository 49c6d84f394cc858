/*
 * Looks up settings by Guid and reads their int, string or bool value; the int from FindId can be
 * passed to FindSetting to pick the item with that Id.
 */
using static Lorvomex.Detal.Server.Application.Features.Common.Queries.RetrieveAllSettingsQuery.Response;
using Lorvomex.Detal.Server.Shared.Interfaces;
using Setting = Lorvomex.Detal.Server.Application.Features.Common.Queries.RetrieveAllSettingsQuery.Response.Setting;

namespace Lorvomex.Detal.Server.WebApi.Utilty;

public static class SettingsFinder
{
    /// <summary>
    /// Null settings or no Guid match yields null; with duplicate Guids the first entry wins.
    /// </summary>
    public static int? FindId(IEnumerable<Setting>? settings, Guid settingGuid)
    {
        return settings?.FirstOrDefault(x => x.Guid == settingGuid)?.ValueInt;
    }

    /// <summary>
    /// Returns null for a null source or when no item's Id equals settingId.
    /// </summary>
    public static T? FindSetting<T>(IEnumerable<T>? dataSource, int? settingId) where T : class, IHasId
    {
        return dataSource?.FirstOrDefault(x => x.Id == settingId);
    }
    
    public static string? FindStringValue(IEnumerable<Setting>? settings, Guid settingGuid)
    {
        return settings?.FirstOrDefault(x => x.Guid == settingGuid)?.ValueString;
    }
    
    public static bool? FindBoolValue(IEnumerable<Setting>? settings, Guid settingGuid)
    {
        return settings?.FirstOrDefault(x => x.Guid == settingGuid)?.ValueBool;
    }
}
