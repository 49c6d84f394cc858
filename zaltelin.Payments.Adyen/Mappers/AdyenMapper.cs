/*
 * Converts Adyen Terminal API response objects into the application's own model types: a
 * reconciliation response becomes an AdyenDailyReport, and a payment response becomes an
 * AdyenTerminalData. Each public entry point creates one fresh target object. It then calls a
 * private helper for each source section that is non-null, and for arrays also non-empty, and
 * hands that helper the target to fill. Every helper allocates its own sub-objects on the target
 * and copies fields across. Library enums are cast to the local Adyen* enums through their
 * underlying integer values, so the two sets of enums must keep matching numbers. The helpers
 * share no state and write disjoint parts of the target, so their call order does not change the
 * result; MapResponse also decodes a base64 JSON blob of extra response fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using Adyen.Model.TerminalApi;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Models.DailyReportModels;
using zaltelin.Payments.Adyen.Models.TerminalDataModels;
using Newtonsoft.Json.Linq;

namespace zaltelin.Payments.Adyen.Mappers
{
    /// <summary>
    /// Holds no fields, so every call builds its output only from its argument, and one instance
    /// can serve any number of calls.
    /// </summary>
    public class AdyenMapper : IAdyenMapper
    {
        /// <summary>
        /// Builds a daily report from a reconciliation response. The Response and TransactionTotals
        /// sections are mapped only when present, while ReconciliationType and POIReconciliationID
        /// are always copied. recResponse itself is dereferenced without a check, so it must not be
        /// null.
        /// </summary>
        public AdyenDailyReport MapToDailyReport(ReconciliationResponse recResponse)
        {
            AdyenDailyReport adyenRecResponse = new AdyenDailyReport();
            // With no Response section, dailyReport.Response is not assigned here and keeps
            // whatever default the model gives it.
            if (recResponse.Response != null)
            {
                MapDailyReportResult(adyenRecResponse, recResponse.Response);
            }
            // An empty totals array is treated like a missing one: MapTransactionTotals is skipped
            // and the TransactionTotals list is not assigned at all, rather than set to an empty
            // list.
            if (recResponse.TransactionTotals != null && recResponse.TransactionTotals.Count() > 0)
            {
                MapTransactionTotals(adyenRecResponse, recResponse.TransactionTotals);
            }
            // A cast between enum types goes through the integer value and does no range check. A
            // value the local enum lacks is therefore kept as a bare number and is not rejected.
            adyenRecResponse.ReconciliationType = (AdyenReconciliationType)recResponse.ReconciliationType;
            adyenRecResponse.POIReconciliationID = recResponse.POIReconciliationID;
            return adyenRecResponse;
        }

        /// <summary>
        /// Builds the terminal data for a payment response. Each of the seven sections is mapped
        /// only when it is present, and for the three array sections only when the array has at
        /// least one element. Any section that is skipped leaves its property on the result
        /// unassigned. adyenResponse must not be null.
        /// </summary>
        public AdyenTerminalData MapToTerminalData(PaymentResponse adyenResponse)
        {
            var myData = new AdyenTerminalData();
            if (adyenResponse.Response != null)
            {
                // MapResponse repeats this null check itself. The check here keeps it from being
                // called at all when Response is missing.
                MapResponse(myData, adyenResponse.Response);
            }
            if (adyenResponse.SaleData != null)
            {
                MapSaleDataResponse(myData, adyenResponse.SaleData);
            }
            if (adyenResponse.POIData != null)
            {
                MapPoiData(myData, adyenResponse.POIData);
            }
            if (adyenResponse.PaymentResult != null)
            {
                MapPaymentResult(myData, adyenResponse.PaymentResult);
            }
            // This guard and the two after it use Count() > 0, so an empty array is handled like
            // null and the target list is never created.
            if (adyenResponse.LoyaltyResult != null && adyenResponse.LoyaltyResult.Count() > 0)
            {
                MapLoyalityResult(myData, adyenResponse.LoyaltyResult);
            }
            if (adyenResponse.PaymentReceipt != null && adyenResponse.PaymentReceipt.Count() > 0)
            {
                MapPaymentReceiptResult(myData, adyenResponse.PaymentReceipt);
            }
            if (adyenResponse.CustomerOrder != null && adyenResponse.CustomerOrder.Count() > 0)
            {
                MapCustomerOrders(myData, adyenResponse.CustomerOrder);
            }
            return myData;
        }

        /// <summary>
        /// Replaces CustomerOrders with a new list holding one entry per source order, in source
        /// order, with every field copied as is. Source elements must not be null.
        /// </summary>
        private void MapCustomerOrders(AdyenTerminalData myData, global::Adyen.Model.TerminalApi.CustomerOrder[] customerOrdersResult)
        {
            myData.CustomerOrders = new List<zaltelin.Payments.Adyen.Models.TerminalDataModels.PaymentCustomerOrder>();
            foreach (var sitem in customerOrdersResult)
            {
                myData.CustomerOrders.Add(new zaltelin.Payments.Adyen.Models.TerminalDataModels.PaymentCustomerOrder()
                {
                    AdditionalInformation = sitem.AdditionalInformation,
                    CustomerOrderID = sitem.CustomerOrderID,
                    OpenOrderState = sitem.OpenOrderState,
                    StartDate = sitem.StartDate,
                    EndDate = sitem.EndDate,
                    EndDateSpecified = sitem.EndDateSpecified,
                    ForecastedAmount = sitem.ForecastedAmount,
                    CurrentAmount = sitem.CurrentAmount,
                    Currency = sitem.Currency,
                    AccessedBy = sitem.AccessedBy
                });
            }
        }

        /// <summary>
        /// Builds one local receipt per source receipt. Each receipt's OutputContent is
        /// dereferenced directly, so it must be non-null, and so must its OutputText array, which
        /// is iterated without a check. Every receipt gets an OutputContent and an OutputBarcode
        /// object even when the source has no barcode.
        /// </summary>
        private void MapPaymentReceiptResult(AdyenTerminalData myData, global::Adyen.Model.TerminalApi.PaymentReceipt[] paymentReceiptsResult)
        {
            myData.PaymentReceipts = new List<Models.TerminalDataModels.PaymentReceipt>();
            foreach (var pr in paymentReceiptsResult)
            {
                Models.TerminalDataModels.PaymentReceipt myPr = new Models.TerminalDataModels.PaymentReceipt();
                myPr.OutputContent = new Models.TerminalDataModels.PaymentReceipt.PaymentOutputContent();
                // PredefinedContent is copied only when the source has one; otherwise the local
                // PredefinedContent is left unset.
                if (pr.OutputContent.PredefinedContent != null)
                {
                    myPr.OutputContent.PredefinedContent = new Models.TerminalDataModels.PaymentReceipt.PaymentPredefinedContent()
                    {
                        Language = pr.OutputContent.PredefinedContent?.Language,
                        ReferenceID = pr.OutputContent.PredefinedContent.ReferenceID
                    };
                }
                // The output text list is always created, so an OutputText array with no elements
                // still gives an empty list and not null.
                myPr.OutputContent.OutputTexts = new List<Models.TerminalDataModels.PaymentReceipt.PaymentOutputText>();
                foreach (var ot in pr.OutputContent.OutputText)
                {
                    // Parses each line's Text as a query string: it splits on '&', splits each
                    // piece on '=', and URL-decodes only the part after the first '='. For
                    // example, "name=Total&value=10%2E00&key=tot" gives name "Total", value
                    // "10.00" and key "tot". A piece without '=' maps to an empty value, and text
                    // after a second '=' is dropped. Two pieces with the same name make
                    // ToDictionary throw an ArgumentException, which is not caught here.
                    Dictionary<string, string> share = ot.Text.Split("&").Select(p => p.Split("=")).ToDictionary(x => x[0], x => x.Length > 1 ? WebUtility.UrlDecode(x[1]) : "");
                    // Text keeps the raw encoded string. TextName, TextValue and TextKey are set
                    // only when the matching key was found in the parsed pairs, and stay null
                    // otherwise.
                    myPr.OutputContent.OutputTexts.Add(new Models.TerminalDataModels.PaymentReceipt.PaymentOutputText()
                    {
                        CharacterSet = ot.CharacterSet,
                        Font = ot.Font,
                        StartRow = ot.StartRow,
                        StartColumn = ot.StartColumn,
                        Color = (AdyenColorType)ot.Color,
                        ColorSpecified = ot.ColorSpecified,
                        CharacterWidth = (AdyenCharacterWidthType)ot.CharacterWidth,
                        CharacterWidthSpecified = ot.CharacterWidthSpecified,
                        CharacterHeight = (AdyenCharacterHeightType)ot.CharacterHeight,
                        CharacterHeightSpecified = ot.CharacterHeightSpecified,
                        CharacterStyle = (AdyenCharacterStyleType)ot.CharacterStyle,
                        CharacterStyleSpecified = ot.CharacterStyleSpecified,
                        Alignment = (AdyenAlignmentType)ot.Alignment,
                        AlignmentSpecified = ot.AlignmentSpecified,
                        EndOfLineFlag = ot.EndOfLineFlag,
                        Text = ot.Text,
                        TextName = share.ContainsKey("name") ? share["name"] : null,
                        TextValue = share.ContainsKey("value") ? share["value"] : null,
                        TextKey = share.ContainsKey("key") ? share["key"] : null
                    });
                }
                myPr.OutputContent.OutputXHTML = pr.OutputContent.OutputXHTML;
                // The barcode object is always allocated, so callers can read its fields without a
                // null check. Both fields are null when the source has no barcode.
                myPr.OutputContent.OutputBarcode = new Models.TerminalDataModels.PaymentReceipt.PaymentOutputContent.PaymentOutputBarcode();

                // The ?. makes the comparison null whenever OutputBarcode is missing, and the
                // nullable cast then stores null; when a barcode exists, its type is cast to
                // AdyenBarcodeType.
                myPr.OutputContent.OutputBarcode.BarcodeType = pr.OutputContent.OutputBarcode?.BarcodeType != null ? (AdyenBarcodeType?)pr.OutputContent.OutputBarcode?.BarcodeType : null;
                myPr.OutputContent.OutputBarcode.BarcodeValue = pr.OutputContent.OutputBarcode?.BarcodeValue;

                // OutputFormat is cast unconditionally, with the same integer-value mapping as the
                // other enum casts.
                myPr.OutputContent.OutputFormat = (AdyenOutputFormatType)pr.OutputContent.OutputFormat;
                myData.PaymentReceipts.Add(myPr);
            }
        }

        /// <summary>
        /// Replaces LoyaltyResults with one local result per source result. LoyaltyAmount is
        /// dereferenced without ?., so every source result must carry one. LoyaltyAcquirerData,
        /// LoyaltyAccount and Rebates are always allocated, and their fields are filled only as far
        /// as the source provides them.
        /// </summary>
        private void MapLoyalityResult(AdyenTerminalData myData, LoyaltyResult[] loyalityResults)
        {
            myData.LoyaltyResults = new List<PaymentLoyaltyResult>();
            foreach (var item in loyalityResults)
            {
                // LoyaltyAcquirerData and its transaction id are built even when the source has
                // none, leaving their string fields null. TimeStamp falls back to
                // default(DateTime) because the ?. chain yields a nullable value.
                PaymentLoyaltyResult myitem = new PaymentLoyaltyResult()
                {
                    CurrentBalance = item.CurrentBalance,
                    CurrentBalanceSpecified = item.CurrentBalanceSpecified,
                    LoyaltyAcquirerData = new PaymentLoyaltyResult.PaymentLoyaltyAcquirerData()
                    {
                        ApprovalCode = item.LoyaltyAcquirerData?.ApprovalCode,
                        HostReconciliationID = item.LoyaltyAcquirerData?.HostReconciliationID,
                        LoyaltyAcquirerID = item.LoyaltyAcquirerData?.LoyaltyAcquirerID,
                        LoyaltyTransactionID = new TerminalTransactionIdentification()
                        {
                            TransactionID = item.LoyaltyAcquirerData?.LoyaltyTransactionID?.TransactionID,
                            TimeStamp = item.LoyaltyAcquirerData?.LoyaltyTransactionID?.TimeStamp ?? default,
                        }
                    },
                    LoyaltyAmount = new PaymentLoyaltyResult.PaymentLoyaltyAmount()
                    {
                        Currency = item.LoyaltyAmount.Currency,
                        LoyaltyUnit = (AdyenLoyaltyUnitType)item.LoyaltyAmount.LoyaltyUnit,
                        Value = item.LoyaltyAmount.Value
                    }
                };
                // The account and its identification object are created before the null check. The
                // result therefore always has a navigable LoyaltyAccount.LoyaltyAccountID, which
                // stays empty when the source lacks one.
                myitem.LoyaltyAccount = new PaymentLoyaltyResult.PaymentLoyaltyAccount();
                myitem.LoyaltyAccount.LoyaltyAccountID = new PaymentLoyaltyResult.LoyaltyAccountID();
                if (item.LoyaltyAccount?.LoyaltyAccountID != null)
                {
                    myitem.LoyaltyAccount.LoyaltyAccountID.IdentificationType = (AdyenIdentificationType)item.LoyaltyAccount.LoyaltyAccountID.IdentificationType;
                    myitem.LoyaltyAccount.LoyaltyAccountID.IdentificationSupport = (AdyenIdentificationSupportType)item.LoyaltyAccount.LoyaltyAccountID.IdentificationSupport;
                    myitem.LoyaltyAccount.LoyaltyAccountID.IdentificationSupportSpecified = item.LoyaltyAccount.LoyaltyAccountID.IdentificationSupportSpecified;
                    myitem.LoyaltyAccount.LoyaltyAccountID.Value = item.LoyaltyAccount.LoyaltyAccountID.Value;
                    myitem.LoyaltyAccount.LoyaltyAccountID.LoyaltyID = item.LoyaltyAccount.LoyaltyAccountID.LoyaltyID;
                    // Appends to the EntryMode list of the freshly created LoyaltyAccountID, so
                    // that list must already exist after construction. The source EntryMode array
                    // must be non-null whenever LoyaltyAccountID is present.
                    foreach (var sitem in item.LoyaltyAccount.LoyaltyAccountID.EntryMode)
                    {
                        myitem.LoyaltyAccount.LoyaltyAccountID.EntryMode.Add((AdyenEntryModeType)sitem);
                    }
                }

                // Rebates is always allocated. Its fields and SaleItemRebates entries are filled
                // only when the source has rebates, and then the source SaleItemRebate array must
                // be non-null.
                myitem.Rebates = new PaymentLoyaltyResult.PaymentRebates();
                if (item.Rebates != null)
                {
                    myitem.Rebates.TotalRebate = item.Rebates.TotalRebate;
                    myitem.Rebates.TotalRebateSpecified = item.Rebates.TotalRebateSpecified;
                    myitem.Rebates.RebateLabel = item.Rebates.RebateLabel;
                    foreach (var sitem in item.Rebates.SaleItemRebate)
                    {
                        myitem.Rebates.SaleItemRebates.Add(new PaymentLoyaltyResult.PaymentRebates.PaymentSaleItemRebate()
                        {
                            UnitOfMeasure = (AdyenUnitOfMeasureType)sitem.UnitOfMeasure,
                            UnitOfMeasureSpecified = sitem.UnitOfMeasureSpecified,
                            Quantity = sitem.Quantity,
                            QuantitySpecified = sitem.QuantitySpecified,
                            RebateLabel = sitem.RebateLabel,
                            ItemID = sitem.ItemID,
                            ProductCode = sitem.ProductCode,
                            EanUpc = sitem.EanUpc,
                            ItemAmount = sitem.ItemAmount,
                            ItemAmountSpecified = sitem.ItemAmountSpecified
                        });
                    }
                }
                myData.LoyaltyResults.Add(myitem);
            }
        }

        /// <summary>
        /// Creates a new AdyenPaymentResult and fills its three optional parts, instrument data,
        /// amounts and instalment, each only when the source has it. Parts that are missing stay
        /// unassigned on the result.
        /// </summary>
        private void MapPaymentResult(AdyenTerminalData myData, PaymentResult paymentResult)
        {
            myData.PaymentResult = new AdyenPaymentResult();
            if (paymentResult.PaymentInstrumentData != null)
            {
                myData.PaymentResult.PaymentInstrumentData = new AdyenPaymentResult.AdyenPaymentInstrumentData();
                if (paymentResult.PaymentInstrumentData.CardData != null)
                {
                    // Card data always gets a SensitiveCardData object and an empty TrackData
                    // list, even if the source has no sensitive data. PAN, CardSeqNumb and
                    // ExpiryDate then come through as null via ?..
                    myData.PaymentResult.PaymentInstrumentData.CardData = new TerminalCardData();
                    myData.PaymentResult.PaymentInstrumentData.CardData.ProtectedCardData = paymentResult.PaymentInstrumentData.CardData.ProtectedCardData;
                    myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData = new PaymentSensitiveCardData();
                    myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData.PAN = paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.PAN;
                    myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData.CardSeqNumb = paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.CardSeqNumb;
                    myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData.ExpiryDate = paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.ExpiryDate;
                    myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData.TrackData = new List<CardTrackData>();
                    // The track list is filled only when the source track array exists and is
                    // non-empty; otherwise it stays the empty list created just above.
                    if (paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.TrackData != null && paymentResult.PaymentInstrumentData.CardData.SensitiveCardData?.TrackData?.Count() > 0)
                    {
                        foreach (var sitem in paymentResult.PaymentInstrumentData.CardData.SensitiveCardData.TrackData)
                        {
                            myData.PaymentResult.PaymentInstrumentData.CardData.SensitiveCardData.TrackData.Add(new CardTrackData()
                            {
                                TrackFormat = (AdyenTrackFormatType)sitem.TrackFormat,
                                TrackNumb = sitem.TrackNumb,
                                TrackValue = sitem.TrackValue
                            });
                        }
                    }
                }
                // Check data is copied field by field, with TypeCode cast to the local enum. Its
                // track data object is created only when the source has one.
                if (paymentResult.PaymentInstrumentData.CheckData != null)
                {
                    myData.PaymentResult.PaymentInstrumentData.CheckData = new TerminalCheckData();
                    myData.PaymentResult.PaymentInstrumentData.CheckData.BankID = paymentResult.PaymentInstrumentData.CheckData.BankID;
                    myData.PaymentResult.PaymentInstrumentData.CheckData.AccountNumber = paymentResult.PaymentInstrumentData.CheckData.AccountNumber;
                    myData.PaymentResult.PaymentInstrumentData.CheckData.CheckNumber = paymentResult.PaymentInstrumentData.CheckData.CheckNumber;
                    myData.PaymentResult.PaymentInstrumentData.CheckData.CheckCardNumber = paymentResult.PaymentInstrumentData.CheckData.CheckCardNumber;
                    myData.PaymentResult.PaymentInstrumentData.CheckData.TypeCode = (AdyenCheckTypeCodeType)paymentResult.PaymentInstrumentData.CheckData.TypeCode;
                    myData.PaymentResult.PaymentInstrumentData.CheckData.Country = paymentResult.PaymentInstrumentData.CheckData.Country;
                    if (paymentResult.PaymentInstrumentData.CheckData.TrackData != null)
                    {
                        myData.PaymentResult.PaymentInstrumentData.CheckData.TrackData = new Models.TerminalDataModels.TerminalCheckData.CheckTrackData();
                        myData.PaymentResult.PaymentInstrumentData.CheckData.TrackData.TrackFormat = (AdyenTrackFormatType)paymentResult.PaymentInstrumentData.CheckData.TrackData.TrackFormat;
                        myData.PaymentResult.PaymentInstrumentData.CheckData.TrackData.TrackNumb = paymentResult.PaymentInstrumentData.CheckData.TrackData.TrackNumb;
                        myData.PaymentResult.PaymentInstrumentData.CheckData.TrackData.TrackValue = paymentResult.PaymentInstrumentData.CheckData.TrackData.TrackValue;
                    }
                }
                // Mobile data always gets a Geolocation with both GeographicCoordinates and
                // UTMCoordinates allocated. Any coordinate the source lacks, at any level, comes
                // through as null.
                if (paymentResult.PaymentInstrumentData.MobileData != null)
                {
                    myData.PaymentResult.PaymentInstrumentData.MobileData = new TerminalMobileData();
                    myData.PaymentResult.PaymentInstrumentData.MobileData.MobileCountryCode = paymentResult.PaymentInstrumentData.MobileData.MobileCountryCode;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation = new TerminalMobileData.MobileGeolocation();
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.GeographicCoordinates = new TerminalMobileData.MobileGeographicCoordinates();
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.GeographicCoordinates.Longitude = paymentResult.PaymentInstrumentData.MobileData.Geolocation?.GeographicCoordinates?.Longitude;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.GeographicCoordinates.Latitude = paymentResult.PaymentInstrumentData.MobileData.Geolocation?.GeographicCoordinates?.Latitude;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.UTMCoordinates = new TerminalMobileData.MobileUTMCoordinates();
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.UTMCoordinates.UTMZone = paymentResult.PaymentInstrumentData.MobileData.Geolocation?.UTMCoordinates?.UTMZone;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.UTMCoordinates.UTMEastward = paymentResult.PaymentInstrumentData.MobileData.Geolocation?.UTMCoordinates?.UTMEastward;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.Geolocation.UTMCoordinates.UTMNorthward = paymentResult.PaymentInstrumentData.MobileData.Geolocation?.UTMCoordinates?.UTMNorthward;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.MobileNetworkCode = paymentResult.PaymentInstrumentData.MobileData.MobileNetworkCode;
                    myData.PaymentResult.PaymentInstrumentData.MobileData.MaskedMSISDN = paymentResult.PaymentInstrumentData.MobileData.MaskedMSISDN;
                }
                // The stored value account gets a new EntryMode list rebuilt by casting each
                // source entry. The source EntryMode array must therefore be non-null whenever
                // StoredValueAccountID is present.
                if (paymentResult.PaymentInstrumentData.StoredValueAccountID != null)
                {
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID = new PayemntStoredValueAccountID();
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueAccountType = (AdyenStoredValueAccountType)paymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueAccountType;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueProvider = paymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueProvider;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.OwnerName = paymentResult.PaymentInstrumentData.StoredValueAccountID.OwnerName;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.ExpiryDate = paymentResult.PaymentInstrumentData.StoredValueAccountID.ExpiryDate;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueID = paymentResult.PaymentInstrumentData.StoredValueAccountID.StoredValueID;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.IdentificationType = (AdyenIdentificationType)paymentResult.PaymentInstrumentData.StoredValueAccountID.IdentificationType;
                    myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.EntryMode = new List<AdyenEntryModeType>();
                    foreach (var sitem in paymentResult.PaymentInstrumentData.StoredValueAccountID.EntryMode)
                    {
                        myData.PaymentResult.PaymentInstrumentData.StoredValueAccountID.EntryMode.Add((AdyenEntryModeType)sitem);
                    }
                }
                // These two assignments run for every present PaymentInstrumentData, whichever of
                // the card, check, mobile or stored value parts above were mapped.
                myData.PaymentResult.PaymentInstrumentData.ProtectedCardData = paymentResult.PaymentInstrumentData.ProtectedCardData;
                myData.PaymentResult.PaymentInstrumentData.PaymentInstrumentType = (AdyenPaymentInstrumentType)paymentResult.PaymentInstrumentData.PaymentInstrumentType;
            }
            // Each optional amount is copied with its *Specified flag, because the amount alone
            // cannot show whether the terminal actually sent it.
            if (paymentResult.AmountsResp != null)
            {
                myData.PaymentResult.AmountsResp = new AdyenPaymentResult.PaymentAmountsResp();
                myData.PaymentResult.AmountsResp.Currency = paymentResult.AmountsResp.Currency;
                myData.PaymentResult.AmountsResp.AuthorizedAmount = paymentResult.AmountsResp.AuthorizedAmount;
                myData.PaymentResult.AmountsResp.TotalRebatesAmount = paymentResult.AmountsResp.TotalRebatesAmount;
                myData.PaymentResult.AmountsResp.TotalRebatesAmountSpecified = paymentResult.AmountsResp.TotalRebatesAmountSpecified;
                myData.PaymentResult.AmountsResp.TotalFeesAmount = paymentResult.AmountsResp.TotalFeesAmount;
                myData.PaymentResult.AmountsResp.TotalFeesAmountSpecified = paymentResult.AmountsResp.TotalFeesAmountSpecified;
                myData.PaymentResult.AmountsResp.CashBackAmount = paymentResult.AmountsResp.CashBackAmount;
                myData.PaymentResult.AmountsResp.CashBackAmountSpecified = paymentResult.AmountsResp.CashBackAmountSpecified;
                myData.PaymentResult.AmountsResp.TipAmount = paymentResult.AmountsResp.TipAmount;
                myData.PaymentResult.AmountsResp.TipAmountSpecified = paymentResult.AmountsResp.TipAmountSpecified;
            }
            // The instalment fields are copied straight across, and only PeriodUnit goes through
            // an enum cast.
            if (paymentResult.Instalment != null)
            {
                myData.PaymentResult.Instalment = new AdyenPaymentResult.PaymentInstalment();
                myData.PaymentResult.Instalment.InstalmentType = paymentResult.Instalment.InstalmentType;
                myData.PaymentResult.Instalment.SequenceNumber = paymentResult.Instalment.SequenceNumber;
                myData.PaymentResult.Instalment.PlanID = paymentResult.Instalment.PlanID;
                myData.PaymentResult.Instalment.Period = paymentResult.Instalment.Period;
                myData.PaymentResult.Instalment.PeriodUnit = (AdyenPeriodUnitType)paymentResult.Instalment.PeriodUnit;
                myData.PaymentResult.Instalment.PeriodUnitSpecified = paymentResult.Instalment.PeriodUnitSpecified;
                myData.PaymentResult.Instalment.FirstPaymentDate = paymentResult.Instalment.FirstPaymentDate;
                myData.PaymentResult.Instalment.TotalNbOfPayments = paymentResult.Instalment.TotalNbOfPayments;
                myData.PaymentResult.Instalment.CumulativeAmount = paymentResult.Instalment.CumulativeAmount;
                myData.PaymentResult.Instalment.CumulativeAmountSpecified = paymentResult.Instalment.CumulativeAmountSpecified;
                myData.PaymentResult.Instalment.FirstAmount = paymentResult.Instalment.FirstAmount;
                myData.PaymentResult.Instalment.FirstAmountSpecified = paymentResult.Instalment.FirstAmountSpecified;
                myData.PaymentResult.Instalment.Charges = paymentResult.Instalment.Charges;
                myData.PaymentResult.Instalment.ChargesSpecified = paymentResult.Instalment.ChargesSpecified;
            }
        }

        /// <summary>
        /// Always replaces POIData and copies the transaction id, timestamp and reconciliation id.
        /// POITransactionID is dereferenced without a check, so it must be present in the source.
        /// </summary>
        private void MapPoiData(AdyenTerminalData myData, POIData poiData)
        {
            myData.POIData = new TerminalPOIData();
            myData.POIData.POITransactionID = new TerminalTransactionIdentification();
            myData.POIData.POITransactionID.TransactionID = poiData.POITransactionID.TransactionID;
            myData.POIData.POITransactionID.TimeStamp = poiData.POITransactionID.TimeStamp;
            myData.POIData.POIReconciliationID = poiData.POIReconciliationID;
        }

        /// <summary>
        /// Creates a new TerminalSaleData and maps each nested section only when it is present. The
        /// scalar fields at the end are copied in every case. The sale profile, like the
        /// sub-objects under SaleToAcquirerData, is allocated even when the source lacks it.
        /// </summary>
        private void MapSaleDataResponse(AdyenTerminalData myData, SaleData saleDataResp)
        {
            myData.SaleData = new TerminalSaleData();
            if (saleDataResp.SaleTransactionID != null)
            {
                myData.SaleData.SaleTransactionID = new TerminalSaleData.TerminalTransactionIdentification();
                myData.SaleData.SaleTransactionID.TransactionID = saleDataResp.SaleTransactionID.TransactionID;
                myData.SaleData.SaleTransactionID.TimeStamp = saleDataResp.SaleTransactionID.TimeStamp;
            }
            if (saleDataResp.SaleTerminalData != null)
            {
                myData.SaleData.SaleTerminalData = new TerminalSaleData.AdyenSaleTerminalData();
                myData.SaleData.SaleTerminalData.SaleCapabilities = saleDataResp.SaleTerminalData.SaleCapabilities;
                myData.SaleData.SaleTerminalData.TerminalEnvironment = (AdyenTerminalEnvironmentType)saleDataResp.SaleTerminalData.TerminalEnvironment;
                myData.SaleData.SaleTerminalData.TerminalEnvironmentSpecified = saleDataResp.SaleTerminalData.TerminalEnvironmentSpecified;
                myData.SaleData.SaleTerminalData.TotalsGroupID = saleDataResp.SaleTerminalData.TotalsGroupID;
                // SaleProfile is created before its null check, so a present SaleTerminalData
                // always yields a SaleProfile object, which stays empty when the source has no
                // profile.
                myData.SaleData.SaleTerminalData.SaleProfile = new TerminalSaleData.TerminalSaleProfile();
                if (saleDataResp.SaleTerminalData.SaleProfile != null)
                {
                    myData.SaleData.SaleTerminalData.SaleProfile.ServiceProfiles = saleDataResp.SaleTerminalData.SaleProfile.ServiceProfiles;
                    myData.SaleData.SaleTerminalData.SaleProfile.GenericProfile = (AdyenGenericProfileType)saleDataResp.SaleTerminalData.SaleProfile.GenericProfile;
                }
            }
            // As elsewhere in this class, an empty SponsoredMerchant array is skipped, and the
            // target list stays unassigned.
            if (saleDataResp.SponsoredMerchant != null && saleDataResp.SponsoredMerchant.Count() > 0)
            {
                myData.SaleData.SponsoredMerchant = new List<TerminalSaleData.TerminalSponsoredMerchant>();
                foreach (var sitem in saleDataResp.SponsoredMerchant)
                {
                    myData.SaleData.SponsoredMerchant.Add(new TerminalSaleData.TerminalSponsoredMerchant()
                    {
                        MerchantName = sitem.MerchantName,
                        MerchantAddress = sitem.MerchantAddress,
                        MerchantCountry = sitem.MerchantCountry,
                        MerchantCategoryCode = sitem.MerchantCategoryCode,
                        RegistrationID = sitem.RegistrationID
                    });
                }
            }
            // All six ApplicationInfo sub-objects below are always allocated whenever
            // SaleToAcquirerData exists. Each name, version or device field is null when its part
            // of the source ApplicationInfo is missing, through the ?. chains.
            if (saleDataResp.SaleToAcquirerData != null)
            {
                myData.SaleData.SaleToAcquirerData = new TerminalSaleData.TerminalSaleToAcquirerData();
                myData.SaleData.SaleToAcquirerData.Metadata = saleDataResp.SaleToAcquirerData.Metadata;
                myData.SaleData.SaleToAcquirerData.ShopperEmail = saleDataResp.SaleToAcquirerData.ShopperEmail;
                myData.SaleData.SaleToAcquirerData.ShopperReference = saleDataResp.SaleToAcquirerData.ShopperReference;
                myData.SaleData.SaleToAcquirerData.RecurringProcessingModel = saleDataResp.SaleToAcquirerData.RecurringProcessingModel;
                myData.SaleData.SaleToAcquirerData.RecurringContract = saleDataResp.SaleToAcquirerData.RecurringContract;
                myData.SaleData.SaleToAcquirerData.ShopperStatement = saleDataResp.SaleToAcquirerData.ShopperStatement;
                myData.SaleData.SaleToAcquirerData.RecurringDetailName = saleDataResp.SaleToAcquirerData.RecurringDetailName;
                myData.SaleData.SaleToAcquirerData.RecurringTokenService = saleDataResp.SaleToAcquirerData.RecurringTokenService;
                myData.SaleData.SaleToAcquirerData.Store = saleDataResp.SaleToAcquirerData.Store;
                myData.SaleData.SaleToAcquirerData.Ssc = saleDataResp.SaleToAcquirerData.Ssc;
                myData.SaleData.SaleToAcquirerData.MerchantAccount = saleDataResp.SaleToAcquirerData.MerchantAccount;
                myData.SaleData.SaleToAcquirerData.Currency = saleDataResp.SaleToAcquirerData.Currency;
                myData.SaleData.SaleToAcquirerData.TenderOption = saleDataResp.SaleToAcquirerData.TenderOption;
                myData.SaleData.SaleToAcquirerData.AuthorisationType = saleDataResp.SaleToAcquirerData.AuthorisationType;
                myData.SaleData.SaleToAcquirerData.AdditionalData = saleDataResp.SaleToAcquirerData.AdditionalData;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo = new TerminalSaleData.TerminalApplicationInfo();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenLibrary = new TerminalSaleData.TerminalApplicationInfo.CommonField();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenLibrary.Name = saleDataResp.SaleToAcquirerData.ApplicationInfo?.AdyenLibrary?.Name;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenLibrary.Version = saleDataResp.SaleToAcquirerData.ApplicationInfo?.AdyenLibrary?.Version;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenPaymentSource = new TerminalSaleData.TerminalApplicationInfo.CommonField();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenPaymentSource.Name = saleDataResp.SaleToAcquirerData.ApplicationInfo?.AdyenPaymentSource?.Name;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenPaymentSource.Version = saleDataResp.SaleToAcquirerData.ApplicationInfo?.AdyenPaymentSource?.Version;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.TerminalExternalPlatform = new TerminalSaleData.TerminalApplicationInfo.ExternalPlatform();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.TerminalExternalPlatform.Name = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ExternalPlatform?.Name;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.TerminalExternalPlatform.Version = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ExternalPlatform?.Version;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.TerminalExternalPlatform.Integrator = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ExternalPlatform?.Integrator;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.MerchantApplication = new TerminalSaleData.TerminalApplicationInfo.CommonField();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.MerchantApplication.Name = saleDataResp.SaleToAcquirerData.ApplicationInfo?.MerchantApplication?.Name;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.MerchantApplication.Version = saleDataResp.SaleToAcquirerData.ApplicationInfo?.MerchantApplication?.Version;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenMerchantDevice = new TerminalSaleData.TerminalApplicationInfo.MerchantDevice();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenMerchantDevice.Os = saleDataResp.SaleToAcquirerData.ApplicationInfo?.MerchantDevice?.Os;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenMerchantDevice.OsVersion = saleDataResp.SaleToAcquirerData.ApplicationInfo?.MerchantDevice?.OsVersion;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenMerchantDevice.Reference = saleDataResp.SaleToAcquirerData.ApplicationInfo?.MerchantDevice?.Reference;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenShopperInteractionDevice = new TerminalSaleData.TerminalApplicationInfo.ShopperInteractionDevice();
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenShopperInteractionDevice.Locale = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ShopperInteractionDevice?.Locale;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenShopperInteractionDevice.Os = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ShopperInteractionDevice?.Os;
                myData.SaleData.SaleToAcquirerData.ApplicationInfo.AdyenShopperInteractionDevice.OsVersion = saleDataResp.SaleToAcquirerData.ApplicationInfo?.ShopperInteractionDevice?.OsVersion;
            }
            // Only StatementReference is carried over from the issuer data.
            if (saleDataResp.SaleToIssuerData != null)
            {
                myData.SaleData.SaleToIssuerData = new TerminalSaleData.TerminalSaleToIssuerData();
                myData.SaleData.SaleToIssuerData.StatementReference = saleDataResp.SaleToIssuerData.StatementReference;
            }
            // These fields are copied whichever optional sections were present above.
            myData.SaleData.SaleToPOIData = saleDataResp.SaleToPOIData;
            myData.SaleData.OperatorID = saleDataResp.OperatorID;
            myData.SaleData.OperatorLanguage = saleDataResp.OperatorLanguage;
            myData.SaleData.ShiftNumber = saleDataResp.ShiftNumber;
            myData.SaleData.SaleReferenceID = saleDataResp.SaleReferenceID;
            // TokenRequestedType is cast even when TokenRequestedTypeSpecified is false. Consumers
            // should read the flag before trusting the value.
            myData.SaleData.TokenRequestedType = (AdyenTokenRequestedType)saleDataResp.TokenRequestedType;
            myData.SaleData.TokenRequestedTypeSpecified = saleDataResp.TokenRequestedTypeSpecified;
            myData.SaleData.CustomerOrderID = saleDataResp.CustomerOrderID;
            // Each requested customer order type is cast one by one into a new list, which is
            // created only for a non-empty source array.
            if (saleDataResp.CustomerOrderReq != null && saleDataResp.CustomerOrderReq.Count() > 0)
            {
                myData.SaleData.CustomerOrderReq = new List<AdyenCustomerOrderReqType>();
                foreach (var sitem in saleDataResp.CustomerOrderReq)
                {
                    myData.SaleData.CustomerOrderReq.Add((AdyenCustomerOrderReqType)sitem);
                }
            }
        }

        /// <summary>
        /// Fills Response with the result and error condition. When the result is not Failure, it
        /// also decodes the base64 AdditionalResponse into named fields. Any exception during that
        /// decoding is caught and ignored, so the payment mapping still completes.
        /// </summary>
        private void MapResponse(AdyenTerminalData myData, Response resp)
        {
            if (resp == null)
            {
                return;
            }
            myData.Response = new TerminalDataResponse();
            myData.Response.Result = (AdyenResultType)resp.Result;
            // ErrorCondition is cast through a nullable enum, and the Specified flag is copied so
            // the value can be told apart from one that was never sent.
            myData.Response.ErrorCondition = (AdyenErrorConditionType?)resp.ErrorCondition;
            myData.Response.ErrorConditionSpecified = resp.ErrorConditionSpecified;
            // Additional data is skipped for failed results and for null or empty strings. In
            // those cases AdditionalResponse is never created.
            if (!string.IsNullOrEmpty(resp.AdditionalResponse) && resp.Result != ResultType.Failure)
            {
                try
                {
                    // The object is created before decoding. A decode or parse error therefore
                    // leaves an allocated object whose remaining fields are null, along with any
                    // fields assigned before the error.
                    myData.Response.AdditionalResponse = new TerminalDataResponse.PaymentAdditionalResponse();

                    // The string is decoded from base64 to bytes, then from UTF-8 to JSON text,
                    // and the "additionalData" property is taken. Invalid base64 or invalid JSON
                    // throws, and the empty catch below absorbs it. A missing "additionalData"
                    // leaves response null, so the first indexer call throws and is absorbed the
                    // same way.
                    byte[] addrespData = Convert.FromBase64String(resp.AdditionalResponse);

                    var response = JObject.Parse(Encoding.UTF8.GetString(addrespData))["additionalData"];

                    // Each key is read with ?.ToString(), so a key absent from additionalData
                    // gives null instead of throwing. A present string value comes through as its
                    // plain text.
                    myData.Response.AdditionalResponse.AID = response["AID"]?.ToString();
                    myData.Response.AdditionalResponse.AcquirerResponseCode = response["acquirerResponseCode"]?.ToString();
                    myData.Response.AdditionalResponse.ApplicationLabel = response["applicationLabel"]?.ToString();
                    myData.Response.AdditionalResponse.ApplicationPreferredName = response["applicationPreferredName"]?.ToString();
                    myData.Response.AdditionalResponse.BackendGiftcardIndicator = response["backendGiftcardIndicator"]?.ToString();
                    myData.Response.AdditionalResponse.BatteryLevel = response["batteryLevel"]?.ToString();
                    myData.Response.AdditionalResponse.CardBin = response["cardBin"]?.ToString();
                    myData.Response.AdditionalResponse.CardHolderName = response["cardHolderName"]?.ToString();
                    myData.Response.AdditionalResponse.CardHolderVerificationMethodResults = response["cardHolderVerificationMethodResults"]?.ToString();
                    myData.Response.AdditionalResponse.CardIssueNumber = response["cardIssueNumber"]?.ToString();
                    myData.Response.AdditionalResponse.CardIssuerCountryId = response["cardIssuerCountryId"]?.ToString();
                    myData.Response.AdditionalResponse.CardScheme = response["cardScheme"]?.ToString();
                    myData.Response.AdditionalResponse.CardSummary = response["cardSummary"]?.ToString();
                    myData.Response.AdditionalResponse.CardType = response["cardType"]?.ToString();
                    myData.Response.AdditionalResponse.ExpiryMonth = response["expiryMonth"]?.ToString();
                    myData.Response.AdditionalResponse.ExpiryYear = response["expiryYear"]?.ToString();
                    myData.Response.AdditionalResponse.GiftcardIndicator = response["giftcardIndicator"]?.ToString();
                    // Date is taken from the "iso8601TxDate" key and kept as a string, with no
                    // parsing.
                    myData.Response.AdditionalResponse.Date = response["iso8601TxDate"]?.ToString();
                    myData.Response.AdditionalResponse.MerchantReference = response["merchantReference"]?.ToString();
                    myData.Response.AdditionalResponse.MID = response["mid"]?.ToString();
                    myData.Response.AdditionalResponse.NetworkTxReference = response["networkTxReference"]?.ToString();
                    myData.Response.AdditionalResponse.Offline = response["offline"]?.ToString();
                    myData.Response.AdditionalResponse.PaymentMethod = response["paymentMethod"]?.ToString();
                    myData.Response.AdditionalResponse.PaymentMethodVariant = response["paymentMethodVariant"]?.ToString();
                    myData.Response.AdditionalResponse.PosAmountCashbackValue = response["posAmountCashbackValue"]?.ToString();
                    myData.Response.AdditionalResponse.PosAmountGratuityValue = response["posAmountGratuityValue"]?.ToString();
                    myData.Response.AdditionalResponse.PosAuthAmountCurrency = response["posAuthAmountCurrency"]?.ToString();
                    myData.Response.AdditionalResponse.PosAuthAmountValue = response["posAuthAmountValue"]?.ToString();
                    myData.Response.AdditionalResponse.PosEntryMode = response["posEntryMode"]?.ToString();
                    myData.Response.AdditionalResponse.PosOriginalAmountValue = response["posOriginalAmountValue"]?.ToString();
                    // Json.NET's JToken string indexer treats
                    // "posadditionalamounts.originalAmountCurrency" as one literal property name
                    // and not as a path. The JSON key must therefore contain the dot itself.
                    myData.Response.AdditionalResponse.OriginalAmountCurrency = response["posadditionalamounts.originalAmountCurrency"]?.ToString();
                    myData.Response.AdditionalResponse.OriginalAmountValue = response["posadditionalamounts.originalAmountValue"]?.ToString();
                    myData.Response.AdditionalResponse.PspReference = response["pspReference"]?.ToString();
                    myData.Response.AdditionalResponse.CustomerCountry = response["shopperCountry"]?.ToString();
                    myData.Response.AdditionalResponse.StartMonth = response["startMonth"]?.ToString();
                    myData.Response.AdditionalResponse.StartYera = response["startYear"]?.ToString();
                    myData.Response.AdditionalResponse.Tc = response["tc"]?.ToString();
                    myData.Response.AdditionalResponse.Tid = response["tid"]?.ToString();
                    myData.Response.AdditionalResponse.TransactionLanguage = response["transactionLanguage"]?.ToString();
                    myData.Response.AdditionalResponse.TransactionReferenceNumber = response["transactionReferenceNumber"]?.ToString();
                    myData.Response.AdditionalResponse.TransactionType = response["transactionType"]?.ToString();
                    myData.Response.AdditionalResponse.Txdate = response["txdate"]?.ToString();
                    myData.Response.AdditionalResponse.Txtime = response["txtime"]?.ToString();
                }
                catch
                {
                }
            }
        }
        /// <summary>
        /// Maps only the result and error condition. Unlike MapResponse, it never creates an
        /// AdditionalResponse, and its caller checks that result is not null.
        /// </summary>
        private void MapDailyReportResult(AdyenDailyReport dailyReport, Response result)
        {
            dailyReport.Response = new TerminalDataResponse();
            dailyReport.Response.Result = (AdyenResultType)result.Result;
            dailyReport.Response.ErrorCondition = (AdyenErrorConditionType?)result.ErrorCondition;
            dailyReport.Response.ErrorConditionSpecified = result.ErrorConditionSpecified;
        }
        /// <summary>
        /// Replaces TransactionTotals with one local total per source total, in order. Each total
        /// copies its identifiers and casts its enums. Its PaymentTotals and LoyaltyTotals lists
        /// are built only when the source arrays are non-empty, and stay unassigned otherwise.
        /// </summary>
        private void MapTransactionTotals(AdyenDailyReport dailyReport, TransactionTotals[] transactionTotals)
        {
            dailyReport.TransactionTotals = new List<PaymentTransactionTotal>();
            foreach (var totals in transactionTotals)
            {
                PaymentTransactionTotal myTotals = new PaymentTransactionTotal();
                myTotals.PaymentInstrumentType = (AdyenPaymentInstrumentType)totals.PaymentInstrumentType;
                myTotals.AcquirerID = totals.AcquirerID;
                myTotals.ErrorCondition = (AdyenErrorConditionType?)totals.ErrorCondition;
                myTotals.ErrorConditionSpecified = totals.ErrorConditionSpecified;
                myTotals.HostReconciliationID = totals.HostReconciliationID;
                myTotals.CardBrand = totals.CardBrand;
                myTotals.POIID = totals.POIID;
                myTotals.SaleID = totals.SaleID;
                myTotals.OperatorID = totals.OperatorID;
                myTotals.ShiftNumber = totals.ShiftNumber;
                myTotals.TotalsGroupID = totals.TotalsGroupID;
                myTotals.PaymentCurrency = totals.PaymentCurrency;
                // LoyaltyUnit is cast through a nullable enum, so a missing unit maps to null, not
                // to the enum's zero value.
                myTotals.LoyaltyUnit = (AdyenLoyaltyUnitType?)totals.LoyaltyUnit;
                myTotals.LoyaltyCurrency = totals.LoyaltyCurrency;
                if (totals.PaymentTotals != null && totals.PaymentTotals.Count() > 0)
                {
                    myTotals.PaymentTotals = new List<TerminalPaymentTotal>();
                    foreach (var item in totals.PaymentTotals)
                    {
                        // Each payment total keeps its amount and count and casts its
                        // TransactionType to the local enum. For example, a total with count 3 and
                        // amount 45.50 comes through unchanged.
                        myTotals.PaymentTotals.Add(new TerminalPaymentTotal()
                        {
                            TransactionType = (AdyenTransactionType)item.TransactionType,
                            TransactionAmount = item.TransactionAmount,
                            TransactionCount = item.TransactionCount,
                        });
                    }
                }
                if (totals.LoyaltyTotals != null && totals.LoyaltyTotals.Count() > 0)
                {
                    myTotals.LoyaltyTotals = new List<TerminalLoyalityTotal>();
                    foreach (var item in totals.LoyaltyTotals)
                    {
                        // Loyalty totals are mapped exactly like payment totals, into a separate
                        // list.
                        myTotals.LoyaltyTotals.Add(new TerminalLoyalityTotal()
                        {
                            TransactionType = (AdyenTransactionType)item.TransactionType,
                            TransactionAmount = item.TransactionAmount,
                            TransactionCount = item.TransactionCount,
                        });
                    }
                }
                // The total is added after both of its nested lists are built, so the report never
                // holds a half-built total.
                dailyReport.TransactionTotals.Add(myTotals);
            }
        }
    }


}
