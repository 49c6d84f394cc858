/*
 * MediatR command describing a whole sale document to add: header data, buyer identifiers, fiscal
 * data, totals and send state, with nested line positions and payments. The handler answers with
 * the nested Response holding the new integer id. Every member is a settable property and there is
 * no constructor, so the object is filled through initializers or binding.
 */
using System;
using System.Collections.Generic;
using Lorvomex.Detal.Server.Shared.Wrappers;
using MediatR;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Common.Application.Features.Receipts;

namespace Lorvomex.Detal.Common.Application.Features.Receipts.Commands
{
    public class AddNewSaleDocumentCommand : IRequest<IResult<AddNewSaleDocumentCommand.Response>>
    {
        /// <summary>
        /// Nullable, so a document may be created without a GUID.
        /// </summary>
        public Guid? Guid { get; set; }
        public int WorkstationId { get; set; }
        public DateTime IssueDateUtc { get; set; }
        public string? BuyerNIP { get; set; }
        public string? BuyerPESEL { get; set; }
        public int? BuyerId { get; set; }
        public string? DocumentNumber { get; set; }
        public int? FiscalNumber { get; set; }
        public string? FiscalPrinterNumber { get; set; }
        public decimal ValueNet { get; set; }
        public decimal ValueGross { get; set; }
        public decimal ValueVat { get; set; }
        /// <summary>
        /// Defaults to Queued when left unset, because Queued is the enum's zero value.
        /// </summary>
        public SaleDocumentSendState State { get; set; }
        public DateTime? LastProcessingDate { get; set; }
        public IReadOnlyList<Position> Positions { get; set; }
        public IReadOnlyList<Payment> Payments { get; set; }

        public class Position
        {
            public Guid? Guid { get; set; }
            public int No { get; set; }
            public int ProductId { get; set; }
            public int VatRateId { get; set; }
            public decimal UserQuantity { get; set; }
            /// <summary>
            /// default! only silences the nullable warning; UserUnit stays null until a caller
            /// assigns it.
            /// </summary>
            public string UserUnit { get; set; } = default!;
            public decimal PriceGross { get; set; }
            public decimal ValueNet { get; set; }
            public decimal ValueGross { get; set; }
            public decimal ValueVat { get; set; }
        }

        public class Payment
        {
            /// <summary>
            /// AdditionalPaymentMethodId below is nullable, so a payment may omit it.
            /// </summary>
            public AppEnums.PaymentType PaymentType { get; set; }
            public decimal PaymentValue { get; set; }
            public int? AdditionalPaymentMethodId { get; set; }
        }

        /// <summary>
        /// Nested reply type, referenced as AddNewSaleDocumentCommand.Response in the IRequest
        /// declaration of the outer class.
        /// </summary>
        public class Response
        {
            public int Id { get; set; }
        }
    }
}
