/*
 * A customer order reported with a payment, with the same fields as AdyenCustomerOrder. An unset
 * StartDate or EndDate reads as default(DateTime).
 */
namespace zaltelin.Payments.Adyen.Models.TerminalDataModels;

public class PaymentCustomerOrder
{
    public string AdditionalInformation;
    public string CustomerOrderID;
    public bool? OpenOrderState;
    public DateTime StartDate;
    public DateTime EndDate;
    public bool? EndDateSpecified;
    public decimal? ForecastedAmount;
    public decimal? CurrentAmount;
    public string Currency;
    public string AccessedBy;
}
