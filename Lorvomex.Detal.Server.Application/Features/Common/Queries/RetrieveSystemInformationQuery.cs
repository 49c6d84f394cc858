/*
 * Defines a parameterless MediatR query answered with an IResult wrapping a nested Response of
 * account contact details and feature switches. Response is filled through its positional
 * constructor. VatNpSettings lies outside that constructor, so it keeps IndividualConfiguration
 * unless it is assigned after construction.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries
{
    public record RetrieveSystemInformationQuery() : IRequest<IResult<RetrieveSystemInformationQuery.Response>>
    {
        public record Response(string? ClientNumber,
            string AccountManagerName,
            string AccountManagerPhone,
            string AccountManagerEmail,
            LorvomexEnums.SalePriceType SalePriceType,
            bool IsDemo,
            bool AdyenTestMode,
            bool IsTest,
            bool IsAdditionalPaymentMethodEnable,
            bool IsGiftCardEnable,
            bool RequireVerificationBeforeOpenDrawer,
            bool IncludeContractorDiscountPercentage,
            bool InformAboutOutOfStockProduct,
            bool InformAboutMissingClientCardBeforePayment,
            bool AllowIssuingWarehouseDocumentWithoutSaleDocument,
            IReadOnlyList<Response.AdditionalPaymentMethod> AdditionalPaymentMethods)
        {
            public LorvomexEnums.NonVatPositionSettings VatNpSettings { get; set; } =
                LorvomexEnums.NonVatPositionSettings.IndividualConfiguration;

            /// <summary>
            /// Redeclaring this positional property with an initializer turns a null constructor
            /// argument into an empty array, so passing null yields a list with Count 0 instead of
            /// null.
            /// </summary>
            public IReadOnlyList<AdditionalPaymentMethod> AdditionalPaymentMethods { get; init; } =
                AdditionalPaymentMethods ?? Array.Empty<AdditionalPaymentMethod>();

            /// <summary>
            /// Both members are nullable, so an entry may lack an Id or a Name.
            /// </summary>
            public record AdditionalPaymentMethod(int? Id, string? Name);
        }
    }
}
