/*
 * Login values for the terminal, every member a settable string. OperatorLanguage starts as "PL"
 * unless it is overwritten.
 */
namespace zaltelin.Payments.Adyen.Models;

public class AdyenLoginModel
{
    public string RequestServiceId { get; set; }
    public string ManufacturerID { get; set; }
    public string ApplicationName { get; set; }
    public string SoftwareVersion { get; set; }
    public string CertificationCode { get; set; }
    public string OperatorLanguage { get; set; } = "PL";
    public string OperatorID { get; set; }
}
