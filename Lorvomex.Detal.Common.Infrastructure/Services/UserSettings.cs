/*
 * Mutable in-memory holder for two user preferences: the category search mode and an out-of-stock
 * products flag.
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class UserSettings : IUserSettings
    {
        public SearchMode CategorySearchMode { get; set; } = default!;
        public bool OutOfStockProduct { get; set; }
    }
}
