/*
 * Builds Adyen Terminal API request messages for a terminal reached over a local connection, one
 * method per operation: payment, card acquisition, refund, abort, transaction status,
 * reconciliation, diagnosis, login and logout. Every method takes its header from CreateHeader,
 * which stamps the sale and POI identifiers fixed at construction together with a caller-supplied
 * service id, and then attaches an operation-specific payload. The payment, card acquisition and
 * refund builders repeat the same application-info step with 40-character truncation and the same
 * receipt flag. Abort and status requests point back at an earlier payment by its service id, so
 * callers must keep the service id they used for that payment. Nothing here sends a message; each
 * method only returns a new SaleToPOIRequest.
 */
using Adyen.Model.ApplicationInformation;
using Adyen.Model.Terminal;
using Adyen.Model.TerminalApi;
using Adyen.Model.TerminalApi.Message;
using zaltelin.Payments.Adyen.Models;

namespace zaltelin.Payments.Adyen.Wrappers;

/// <summary>
/// Holds no per-request state, so one instance can build any number of messages for the same sale
/// system and terminal pair.
/// </summary>
public class AdyenLocalWrapper : IAdyenLocalWrapper
{
    /// <summary>
    /// Goes into every header and into the MessageReference of abort and status requests, so it
    /// must match the SaleID used when the referenced payment was sent.
    /// </summary>
    private readonly string SaleId;
    /// <summary>
    /// Goes into every header and also names the terminal to diagnose in GetDiagnosisRequest.
    /// </summary>
    private readonly string PoiId;
    
    public AdyenLocalWrapper(string saleId, string poiId)
    {
        SaleId = saleId;
        PoiId = poiId;
    }

    /// <summary>
    /// Builds a Payment-category request for value in currency. A null serviceId or transactionGuid
    /// is passed through as-is, leaving ServiceID or TransactionID unset. isBlikPayment limits
    /// accepted brands, and printCardConfirmation controls the receipt handling option.
    /// </summary>
    public SaleToPOIRequest GetPaymentRequest(decimal value, string currency = "PLN", AdyenAppInfo? adyenAppInfo = default, String? serviceId = default, string? transactionGuid = default, bool isBlikPayment = false, bool printCardConfirmation = true)
    {
        //**************************************************************
        // Header
        var header = CreateHeader(MessageCategoryType.Payment, serviceId);
        
        // Clips to at most 40 characters: a 50-character name keeps its first 40, while a
        // 12-character name is kept whole. When adyenAppInfo or the name is null, the lifted
        // comparison null > 40 is false, so the else branch yields null without throwing.
        var merchantApplicationName = adyenAppInfo?.MerchantApplicationName?.Length > 40 ? adyenAppInfo?.MerchantApplicationName.Substring(0, 40) : adyenAppInfo?.MerchantApplicationName;
        var merchantDeviceOs = adyenAppInfo?.MerchantDeviceOs?.Length > 40 ? adyenAppInfo?.MerchantDeviceOs.Substring(0, 40) : adyenAppInfo?.MerchantDeviceOs;
        
        var saleToAcquirerData = new SaleToAcquirerData
        {
            ApplicationInfo = new ApplicationInfo
            {
                MerchantApplication = new CommonField()
                {
                    Name = merchantApplicationName,
                    Version = adyenAppInfo?.MerchantApplicationVersion
                },
                MerchantDevice = new MerchantDevice
                {
                    Os = merchantDeviceOs,
                    OsVersion = adyenAppInfo?.MerchantDeviceOsVersion
                }
            }
        };
        // Only when receipts are not printed by the terminal is TenderOption set; otherwise it is
        // left unset.
        if (!printCardConfirmation)
        {
            saleToAcquirerData.TenderOption = "ReceiptHandler";
        }
        var request = new PaymentRequest
        {
            SaleData = new SaleData
            {
                SaleTransactionID = new TransactionIdentification
                {
                    TransactionID = transactionGuid,
                    TimeStamp = DateTime.Now
                },
                SaleToPOIData = null,
                SaleToAcquirerData = saleToAcquirerData
            },
            PaymentTransaction = new PaymentTransaction
            {
                AmountsReq = new AmountsReq
                {
                    Currency = currency,
                    RequestedAmount = value
                }
            },
        };

        var requestMessage = new SaleToPOIRequest
        {
            MessageHeader = header,
            MessagePayload = request
        };

        // Runs after requestMessage is built, but request is the same object held as its payload,
        // so the restriction still ends up in the returned message.
        if (isBlikPayment)
        {
            // Replaces any transaction conditions with a single allowed brand, blik_pos.
            request.PaymentTransaction.TransactionConditions = new TransactionConditions()
            {
                AllowedPaymentBrand = new[] { "blik_pos" }
            };
        }
        
        return requestMessage;
    }

    /// <summary>
    /// Builds a request with the CardAcquisition header category but otherwise takes the same
    /// parameters as the payment builder.
    /// </summary>
    public SaleToPOIRequest GetCardAcquisitionRequest(decimal value, string currency = "PLN", AdyenAppInfo? adyenAppInfo = default, string? serviceId = default, string? transactionGuid = default, bool printCardConfirmation = true)
    {
        //**************************************************************
        // Header
        var header = CreateHeader(MessageCategoryType.CardAcquisition, serviceId);
        
        // Same 40-character clipping as in GetPaymentRequest; a null name or OS stays null.
        var merchantApplicationName = adyenAppInfo?.MerchantApplicationName?.Length > 40 ? adyenAppInfo?.MerchantApplicationName.Substring(0, 40) : adyenAppInfo?.MerchantApplicationName;
        var merchantDeviceOs = adyenAppInfo?.MerchantDeviceOs?.Length > 40 ? adyenAppInfo?.MerchantDeviceOs.Substring(0, 40) : adyenAppInfo?.MerchantDeviceOs;
        
        var saleToAcquirerData = new SaleToAcquirerData
        {
            ApplicationInfo = new ApplicationInfo
            {
                MerchantApplication = new CommonField()
                {
                    Name = merchantApplicationName,
                    Version = adyenAppInfo?.MerchantApplicationVersion
                },
                MerchantDevice = new MerchantDevice
                {
                    Os = merchantDeviceOs,
                    OsVersion = adyenAppInfo?.MerchantDeviceOsVersion
                }
            }
        };
        if (!printCardConfirmation)
        {
            saleToAcquirerData.TenderOption = "ReceiptHandler";
        }
        // The payload carries the amount as TotalAmount and marks the payment type as Refund.
        // Unlike the payment builder, its SaleData holds only the transaction id and timestamp.
        var request = new CardAcquisitionRequest
        {
            SaleData = new SaleData
            {
                SaleTransactionID = new TransactionIdentification
                {
                    TransactionID = transactionGuid,
                    TimeStamp = DateTime.Now
                }
            },
            CardAcquisitionTransaction = new CardAcquisitionTransaction()
            {
                TotalAmount = value,
                PaymentType = PaymentType.Refund
            }
        };

        var requestMessage = new SaleToPOIRequest
        {
            MessageHeader = header,
            MessagePayload = request
        };
        return requestMessage;
    }

    /// <summary>
    /// Shares the Payment header category with GetPaymentRequest. The only payload difference is
    /// PaymentData with PaymentType Refund, so the terminal reads the amount as money returned
    /// rather than charged.
    /// </summary>
    public SaleToPOIRequest GetRefundRequest(decimal value, string currency = "PLN", AdyenAppInfo? adyenAppInfo = default, String? serviceId = default, string? transactionGuid = default, bool printCardConfirmation = true)
    {
        //**************************************************************
        // Header
        var header = CreateHeader(MessageCategoryType.Payment, serviceId);
        
        // Same 40-character clipping as in the other builders; a value of exactly 40 characters is
        // kept unchanged.
        var merchantApplicationName = adyenAppInfo?.MerchantApplicationName?.Length > 40 ? adyenAppInfo?.MerchantApplicationName.Substring(0, 40) : adyenAppInfo?.MerchantApplicationName;
        var merchantDeviceOs = adyenAppInfo?.MerchantDeviceOs?.Length > 40 ? adyenAppInfo?.MerchantDeviceOs.Substring(0, 40) : adyenAppInfo?.MerchantDeviceOs;
        
        var saleToAcquirerData = new SaleToAcquirerData
        {
            ApplicationInfo = new ApplicationInfo
            {
                MerchantApplication = new CommonField()
                {
                    Name = merchantApplicationName,
                    Version = adyenAppInfo?.MerchantApplicationVersion
                },
                MerchantDevice = new MerchantDevice
                {
                    Os = merchantDeviceOs,
                    OsVersion = adyenAppInfo?.MerchantDeviceOsVersion
                }
            }
        };
        // Same receipt option as for payments: set only when printCardConfirmation is false.
        if (!printCardConfirmation)
        {
            saleToAcquirerData.TenderOption = "ReceiptHandler";
        }
        var request = new PaymentRequest
        {
            SaleData = new SaleData
            {
                SaleTransactionID = new TransactionIdentification
                {
                    TransactionID = transactionGuid,
                    TimeStamp = DateTime.Now
                },
                SaleToPOIData = null,
                SaleToAcquirerData = saleToAcquirerData
            },
            PaymentTransaction = new PaymentTransaction
            {
                AmountsReq = new AmountsReq
                {
                    Currency = currency,
                    RequestedAmount = value,
                }
            },
            PaymentData = new PaymentData()
            {
                PaymentType = PaymentType.Refund
            }
        };

        var requestMessage = new SaleToPOIRequest
        {
            MessageHeader = header,
            MessagePayload = request
        };
        return requestMessage;
    }

    /// <summary>
    /// serviceId is the fresh id for the abort message itself, and activeTransactionServiceId is
    /// the id of the payment being cancelled. The two are separate values in the header and the
    /// reference.
    /// </summary>
    public SaleToPOIRequest GetCancelSellRequest(string serviceId, string activeTransactionServiceId)
    {
        var header = CreateHeader(MessageCategoryType.Abort, serviceId);
        
        // Sends a fixed reason text and always references the Payment category, so this message
        // targets payment requests.
        var abortRequest = new AbortRequest()
        {
            AbortReason = "Transakcja anulowana przez kasjera",
            MessageReference = new MessageReference()
            {
                MessageCategory = MessageCategoryType.Payment,
                SaleID = SaleId,
                ServiceID = activeTransactionServiceId,
            }
        };

        var requestMessage = new SaleToPOIRequest()
        {
            MessageHeader = header,
            MessagePayload = abortRequest
        };
        return requestMessage;
    }

    /// <summary>
    /// Asks the terminal for the outcome of the payment sent with lastTransactionServiceId, using
    /// serviceId as the id of this status message itself.
    /// </summary>
    public SaleToPOIRequest GetTransactionStatusRequest(string serviceId, string lastTransactionServiceId, bool printCardConfirmation = true)
    {

        var header = CreateHeader(MessageCategoryType.TransactionStatus, serviceId);
        
        var transactionStatusRequest = new TransactionStatusRequest()
        {
            MessageReference = new MessageReference()
            {
                MessageCategory = MessageCategoryType.Payment,
                SaleID = SaleId,
                ServiceID = lastTransactionServiceId,
            }
        };
        
        // When receipts were not printed by the terminal, the request asks for a reprint of both
        // the cashier and customer receipts to be returned with the status.
        if(!printCardConfirmation)
        {
            transactionStatusRequest.ReceiptReprintFlag = true;
            transactionStatusRequest.DocumentQualifier =  new[] { DocumentQualifierType.CashierReceipt, DocumentQualifierType.CustomerReceipt };
        }
        var requestMessage = new SaleToPOIRequest()
        {
            MessageHeader = header,
            MessagePayload = transactionStatusRequest
        };
        
        return requestMessage;
    }

    /// <summary>
    /// Builds a SaleReconciliation request under the Reconciliation category; its payload carries
    /// no amounts or totals.
    /// </summary>
    public SaleToPOIRequest GetDailyReportRequest(string serviceId)
    {
        var header = CreateHeader(MessageCategoryType.Reconciliation, serviceId);
        
        var decoder = new ReconciliationRequest()
        {
            ReconciliationType = ReconciliationType.SaleReconciliation,
            POIReconciliationID = null //Leave empty - so POI generates it
        };
        
        var requestMessage = new SaleToPOIRequest()
        {
            MessageHeader = header,
            MessagePayload = decoder
        };
        return requestMessage;
    }

    /// <summary>
    /// Builds a diagnosis request for the terminal set at construction, with host diagnosis not
    /// requested.
    /// </summary>
    public SaleToPOIRequest GetDiagnosisRequest(string serviceId)
    {
        var header = CreateHeader(MessageCategoryType.Diagnosis, serviceId);
        
        var decoder = new DiagnosisRequest()
        {
            POIID = PoiId, HostDiagnosisFlag = false
        };
        
        var requestMessage = new SaleToPOIRequest()
        {
            MessageHeader = header,
            MessagePayload = decoder
        };
        return requestMessage;
    }

    /// <summary>
    /// Takes the service id from loginModel.RequestServiceId rather than from a separate parameter.
    /// </summary>
    public SaleToPOIRequest GetLoginRequest(AdyenLoginModel loginModel)
    {
        var header = CreateHeader(MessageCategoryType.Login, loginModel.RequestServiceId);
        
            var decoder = new LoginRequest()
            {
                DateTime = DateTime.Now,
                SaleSoftware = new SaleSoftware()
                {
                    ManufacturerID = loginModel.ManufacturerID,
                    ApplicationName = loginModel.ApplicationName,
                    SoftwareVersion = loginModel.SoftwareVersion,
                    CertificationCode = !string.IsNullOrEmpty(loginModel.CertificationCode) ? loginModel.CertificationCode : "N/A",
                },
                SaleTerminalData = new SaleTerminalData()
                {
                    TerminalEnvironment = TerminalEnvironmentType.Attended,
                    TerminalEnvironmentSpecified = true,
                    SaleCapabilities = "CashierDisplay CustomerDisplay PrinterReceipt",
                },
                OperatorID = loginModel.OperatorID, 
                OperatorLanguage = loginModel.OperatorLanguage
            };

        var requestMessage = new SaleToPOIRequest()
        {
            MessageHeader = header,
            MessagePayload = decoder
        };

        return requestMessage;
    }

    /// <summary>
    /// The payload is an empty LogoutRequest; only the header's service id varies between calls.
    /// </summary>
    public SaleToPOIRequest GetLogoutRequest(string serviceId)
    {   
        var saleToPoi = new SaleToPOIRequest();
        saleToPoi.MessageHeader = CreateHeader(MessageCategoryType.Logout, serviceId);
        saleToPoi.MessagePayload= new LogoutRequest();

        return saleToPoi;
    }
    
    /// <summary>
    /// Every header is a Service-class Request carrying the stored SaleId and PoiId. serviceId may
    /// be null and is copied as given, and DeviceID is left at its default.
    /// </summary>
    private MessageHeader CreateHeader(MessageCategoryType category, string? serviceId)
    {
        var header = new MessageHeader
        {
            MessageClass = MessageClassType.Service,
            MessageCategory = category,
            MessageType = MessageType.Request,
            SaleID = SaleId,
            POIID = PoiId,
            ServiceID = serviceId,
            DeviceID = default
        };
        return header;
    }
}
