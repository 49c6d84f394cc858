/*
 * Registers AutoMapper maps that turn results from three payment terminal integrations (eService,
 * PolCard and Adyen) into the shared TerminalPaymentDetails model. Each map sets only the
 * destination members it lists, and AutoMapper fills any other members by matching source member
 * names. Parsing and result conversion go through helper methods of this same partial class. Each
 * map stamps its own terminal-specific constants into the result.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.eService.Models;
using zaltelin.Payments.PolCard.Models;
using Lorvomex.Shared.Utility.Events;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles;

public partial class TerminalPaymentMapProfile : Profile
{
    /// <summary>
    /// The maps are declared in the constructor because AutoMapper reads a profile's configuration
    /// when the profile is created and added to a mapper configuration.
    /// </summary>
    public TerminalPaymentMapProfile()
    {


        // Every eService value is read from the nested TransactionData.Details object.
        // TerminalType is a constant, so each mapped eService payment is tagged ECR2EService
        // whatever the source holds.
        CreateMap<EServiceTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Amount, opt => opt.MapFrom(src => src.TransactionData.Details.Value))
            .ForMember(dest => dest.CashbackDifference, opt => opt.MapFrom(src => src.TransactionData.Details.CurrencyRate))
            .ForMember(dest => dest.CashbackMessage, opt => opt.MapFrom(src => src.TransactionData.Details.DccText))
            .ForMember(dest => dest.ConversionAdditionalText, opt => opt.MapFrom(src => src.TransactionData.Details.AdditionalDccText))
            .ForMember(dest => dest.CashbackCurrencyDifference, opt => opt.MapFrom(src => src.TransactionData.Details.CashbackCashValue))
            .ForMember(dest => dest.Balance, opt => opt.MapFrom(src => src.TransactionData.Details.CardOfflineBalance))
            .ForMember(dest => dest.CashbackRate, opt => opt.MapFrom(src => src.TransactionData.Details.DccCurrencyPrecision))
            .ForMember(dest => dest.BlikCode, opt => opt.MapFrom(src => src.TransactionData.Details.BlikEnteredCode))
            .ForMember(dest => dest.BlikReference, opt => opt.MapFrom(src => src.TransactionData.Details.BlikReferenceCode))
            .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src => src.TransactionData.Details.CardExpiryDate))
             .ForMember(dest => dest.AuthorizationNumber, opt => opt.MapFrom(src => src.TransactionData.Details.OperatorName))
            .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.ECR2EService));

        // PolCard reports success as a flag. When IsSuccess is false, Result becomes Failure and
        // ResultCode is copied into ErrorMessage; when it is true, ErrorMessage is null. Amount
        // and Cashback are both parsed from the same source Amount, and EntryMode is fixed at 0.
        CreateMap<PolCardTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => src.IsSuccess ? TransactionResult.Success : TransactionResult.Failure))
            .ForMember(dest => dest.AuthorizationNumber, opt => opt.MapFrom(src => src.AuthCode))
            .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src => src.IsSuccess ? null : src.ResultCode))
            .ForMember(dest => dest.MerchantNumber, opt => opt.MapFrom(src => src.MID))
            .ForMember(dest => dest.CardNumber, opt => opt.MapFrom(src => src.MaskedPan))
            .ForMember(dest => dest.CardName, opt => opt.MapFrom(src => src.CardName))
            .ForMember(dest => dest.TerminalNumber, opt => opt.MapFrom(src => src.TID))
            .ForMember(dest => dest.TransactionNumber, opt => opt.MapFrom(src => src.TransactionId))
            .ForMember(dest => dest.Amount, opt => opt.MapFrom(src => ParsePolCardAmount(src.Amount)))
            .ForMember(dest => dest.TransactionCardName, opt => opt.MapFrom(src => src.CardName))
            .ForMember(dest => dest.EntryMode, opt => opt.MapFrom(src => 0))
            .ForMember(dest => dest.Cashback, opt => opt.MapFrom(src => ParsePolCardAmount(src.Amount)))
            .ForMember(dest => dest.CardExpiryDate, opt => opt.MapFrom(src => ParsePolCardYearMonth(src.ExpiryDate)));

        // The Adyen map fixes AuthorizationType to Acquirer, EntryMode to 0, CashbackRate to 2 and
        // CardName to a single space. ErrorMessage gets the ErrorCondition text only when both
        // Response and ErrorCondition are non-null, and AuthorizationNumber is null when SaleData
        // is missing.
        CreateMap<AdyenTerminalData, TerminalPaymentDetails>()
            .ForMember(dest => dest.Result, opt => opt.MapFrom(src => MapAdyenResult(src.Response.Result)))
            .ForMember(dest => dest.ErrorMessage, opt => opt.MapFrom(src => src.Response != null && src.Response.ErrorCondition != null
                ? src.Response.ErrorCondition.ToString()
                : null))
            .ForMember(dest => dest.AuthorizationType, opt => opt.MapFrom(src => AuthorizationType.Acquirer))
            .ForMember(dest => dest.EntryMode, opt => opt.MapFrom(src => 0))
            .ForMember(dest => dest.CashbackRate, opt => opt.MapFrom(src => 2))
            .ForMember(dest => dest.CardName, opt => opt.MapFrom(src => " "))
          .ForMember(dest => dest.AuthorizationNumber, opt => opt.MapFrom(src => src.SaleData != null ? src.SaleData.OperatorID : null))
            .ForMember(dest => dest.TerminalType, opt => opt.MapFrom(src => TerminalType.Adyen));
    }
}
