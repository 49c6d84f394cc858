/*
 * Plain settable strings naming the merchant application and the operating system of the device it
 * runs on.
 */
namespace zaltelin.Payments.Adyen.Models;

public class AdyenAppInfo
{
    public string MerchantApplicationName { get; set; }
    public string MerchantApplicationVersion { get; set; }
    public string MerchantDeviceOs { get; set; }
    public string MerchantDeviceOsVersion { get; set; }
}
