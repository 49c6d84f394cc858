/*
 * Maps a payment terminal's daily report onto the fiscalization daily report data type using
 * AutoMapper's name-matching conventions.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Models;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles
{
    public class TerminalDailyReportMapProfile: Profile
    {
        public TerminalDailyReportMapProfile()
        {
            CreateMap<zaltelin.Payments.eService.Models.DailyReport, TerminalDailyRaportData>();
        }
    }
}
