/*
 * Plain mutable data for a gift card, with optional discounted prices and an observable discount
 * collection.
 */
using System.Collections.ObjectModel;

namespace Lorvomex.Detal.Common.UI.ViewModels
{
    public class GiftCardViewModel
    {
		public string Code { get; set; }
		public string Name { get; set; }
		public string TexType { get; set; }
		public decimal Value { get; set; }
		/// <summary>
		/// Nullable, so a price that is absent can be told apart from a price of zero.
		/// </summary>
		public decimal? PriceAfterRegularDiscount { get; set; }
		public decimal? PriceAfterTransactionalDiscount { get; set; }
		/// <summary>
		/// Not initialised here, so it is null until assigned.
		/// </summary>
		public ObservableCollection<SalesDiscountListViewModel> Discounts { get; set; }
		public bool Availability { get; set; } = true;
    }
}
