/*
 * Pages selectable through the navigation service, with explicit numbers from 0 to 15.
 */
namespace Lorvomex.Detal.Common.UI.Models;

public enum ApplicationPage
{
	Sell = 0,
	Categories = 1,
	Contractors = 2,
	ProductsOfCategory = 3,
	ProductDetails = 4,
	Info = 5,
	Settings = 6,
	EndDay = 7,
	Settlements = 8,
	Payments = 9,
	CashState = 10,
	BlockedScreen = 11,
	GiftCards = 12,
	CardIndex = 13,
	SaleDocuments = 14,
    PartialReturn = 15
}
