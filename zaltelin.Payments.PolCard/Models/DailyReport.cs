/*
 * Daily report result carrying only a success flag for IDailyReport.
 */
using zaltelin.Payments.Abstractions.Interfaces;

namespace zaltelin.Payments.PolCard.Models
{
    public class DailyReport : IDailyReport
    {
        public bool IsSuccess { get; set; }
    }
}
