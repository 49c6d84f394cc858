/*
 * Notification that receives the accepted transaction's cash total, which defaults to zero.
 */
namespace Lorvomex.Detal.Common.UI.Components;

public partial class TransactionAcceptedNotification : ComponentBase
{
	[Parameter] public decimal TotalCashSum { get; set; } = 0.00m;
}
