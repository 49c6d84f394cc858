/*
 * Holds two settable preferences: the category search mode and the OutOfStockProduct flag.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Application.Interfaces;
public interface IUserSettings
{
    public WellKnown.SearchMode CategorySearchMode { get; set; }
    public bool OutOfStockProduct { get; set; }
}
