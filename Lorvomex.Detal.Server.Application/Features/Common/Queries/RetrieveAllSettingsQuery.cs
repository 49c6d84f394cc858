/*
 * Defines a MediatR request with no parameters whose reply, wrapped in IResult, bundles three
 * read-only lists: settings, additional payment methods and gift cards, each described by a nested
 * record.
 */
using System;
using System.Collections.Generic;
using MediatR;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Common.Queries;

public record RetrieveAllSettingsQuery : IRequest<IResult<RetrieveAllSettingsQuery.Response>>
{
    public record Response(
        IReadOnlyList<Response.Setting> Settings,
        IReadOnlyList<Response.AdditionalPaymentMethod> AdditionalPaymentMethods,
        IReadOnlyList<Response.GiftCard> GiftCards)
    {
        /// <summary>
        /// A null argument becomes an empty array, so the lists are not null after construction; an
        /// init setter or a with expression can still assign null later.
        /// </summary>
        public IReadOnlyList<Setting> Settings { get; init; } = Settings ?? Array.Empty<Setting>();
        public IReadOnlyList<AdditionalPaymentMethod> AdditionalPaymentMethods { get; init; } = AdditionalPaymentMethods ?? Array.Empty<AdditionalPaymentMethod>();
        public IReadOnlyList<GiftCard> GiftCards { get; init; } = GiftCards ?? Array.Empty<GiftCard>();

        /// <summary>
        /// Holds one nullable field per value type; nothing here ties a Code to any particular
        /// Value field, so all of them may be null together.
        /// </summary>
        public record Setting(
            int? Id,
            string? Code,
            Guid Guid,
            bool? ValueBool,
            DateTime? ValueDateTime,
            decimal? ValueDecimal,
            int? ValueInt,
            string? ValueString,
            byte[]? ValueBinary);


        public record AdditionalPaymentMethod(
            int? Id,
            string Name,
            bool IsAvailable);

        public record GiftCard(int? Id, int ProductId, decimal Value);

    }


}
