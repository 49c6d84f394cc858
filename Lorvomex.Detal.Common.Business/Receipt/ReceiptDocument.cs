/*
 * Models a point-of-sale receipt. It keeps a lazily created position list and recomputes
 * ValueGross and DiscountValueGross whenever the event bus reports that a position of this
 * document was added, changed or removed, then raises ReceiptChanged. One of the Prepare*Payment
 * methods fills both Payments, which go out with the sale commands, and FiscalPayments, which go
 * to the fiscal printer. Fiscalization prints through the printer service and, on success, stores
 * the receipt number and printer identifier for SendAsync and SendFiscalizeInvoice to pass on. For
 * invoices the calls run SendInvoiceAsync, whose response feeds FiscalizeInvoiceAsync, and then
 * SendFiscalizeInvoice; Dispose unregisters the bus handlers.
 */
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Enums;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Business.Abstracts;
using Lorvomex.Detal.Common.Business.Data;
using Lorvomex.Detal.Common.Business.Events;
using Lorvomex.Detal.Common.Business.Exceptions;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Products;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using static Lorvomex.Detal.Server.Shared.Utilty.Calculator;
using AppReceipts = Lorvomex.Detal.Common.Application.Features.Receipts;

namespace Lorvomex.Detal.Common.Business.Receipt
{
    public partial class ReceiptDocument : BusinessEntity, IDisposable
    {

        private readonly IPaymentService _paymentService;
        private readonly IFiscalPrinterService _fiscalPrinterService;
        private readonly IEventBus _eventBus;
        private readonly IServiceProvider _serviceProvider;
        private readonly IMediator _mediator;
        private readonly ILogger<ReceiptDocument> _logger;
        
        private readonly IReceiptQueueService _receiptQueueService;
        private readonly IMapper _mapper;
        private readonly ICurrentCompanyService currentCompanyService;

        /// <summary>
        /// Backing field for Positions, created on first access to that property rather than in the
        /// constructor.
        /// </summary>
        private ReceiptPositionList _positions;
        /// <summary>
        /// Settlement payments copied into IssueReceiptCommand and IssueInvoiceCommand; a cash
        /// entry may hold less than the matching FiscalPayments entry, because this list is capped
        /// at the amount still due.
        /// </summary>
        public List<ReceiptPayment> Payments { get; } = new();
        /// <summary>
        /// Payments handed to the fiscal printer by FiscalizeAsync; filled only by the
        /// Prepare*Payment methods, so one of them must run before fiscalizing.
        /// </summary>
        public List<ReceiptFiscalPayment> FiscalPayments { get; } = new();
        

        public ReceiptDocument(IPaymentService paymentService,
            IFiscalPrinterService fiscalPrinterService,
            IEventBus eventBus,
            
            IServiceProvider serviceProvider,
            IMediator mediator,
            ILogger<ReceiptDocument> logger,
            IReceiptQueueService receiptQueueService,
            IMapper mapper,
            ICurrentCompanyService currentCompanyService
            )
        {


            _paymentService = paymentService;
            _fiscalPrinterService = fiscalPrinterService;
            _eventBus = eventBus;
            // The handlers receive events for every receipt on the bus and filter by Parent, so
            // several documents can share one bus; Dispose removes these three registrations.
            _eventBus.Register<ReceiptPositionChangedEvent>(ReceiptPositionChanged);
            _eventBus.Register<ReceiptPositionAddedEvent>(ReceiptPositionAdded);
            _eventBus.Register<ReceiptPositionRemovedEvent>(ReceiptPositionRemoved);
            _serviceProvider = serviceProvider;
            _mediator = mediator;
            _logger = logger;
            _receiptQueueService = receiptQueueService;
            DocumentType = enumDocumentType.Receipt;
            _mapper = mapper;
            this.currentCompanyService = currentCompanyService;
            // A new identifier for each instance; SendAsync, SendInvoiceAsync and
            // SendWarehouseDocumentAsync all send this same Guid for the document.
            Guid = Guid.NewGuid();
        }

        /// <summary>
        /// Raised after every total recalculation in CalculateTotalSum, so subscribers see the
        /// updated ValueGross and DiscountValueGross.
        /// </summary>
        public event ReceiptChanged ReceiptChanged;

        private void ReceiptPositionChanged(ReceiptPositionChangedEvent arg)
        {
            // Events for positions of other receipts are ignored by reference comparison of the
            // parent document.
            if (arg.Parent != this) return;

            // A change reported for this document about a position that is not in its list throws
            // DomainInconsistencyException before totals are touched.
            if (!Positions.Contains(arg.Position))
            {
                throw new DomainInconsistencyException();
            }

            CalculateTotalSum();
        }
        private void ReceiptPositionAdded(ReceiptPositionAddedEvent arg)
        {
            if (arg.Parent != this) return;

            if (!Positions.Contains(arg.Position))
            {
                throw new DomainInconsistencyException();
            }

            CalculateTotalSum();
        }
        private void ReceiptPositionRemoved(ReceiptPositionRemovedEvent arg)
        {
            // This handler makes no membership check before recomputing; the totals are rebuilt
            // from whatever Positions holds at this moment.
            if (arg.Parent != this) return;


            CalculateTotalSum();
        }


        public Guid Guid { get; set; }
        public decimal ValueGross { get; set; }
        public decimal DiscountValueGross { get; set; }
        public string ContractorIdentifier { get; set; }
        public string ClientCardNumber { get; set; }


        public Contractor Contractor { get; set; }

        public enumDocumentType DocumentType { get; set; }

        /// <summary>
        /// Null until a fiscalization succeeds; SendAsync sends 0 in its place and
        /// SendFiscalizeInvoice refuses to run while it is null.
        /// </summary>
        public int? ReceiptNumber { get; private set; }
        public string FiscalPrinterNumber { get; private set; }
        public bool Fiscalized { get; private set; }

        /// <summary>
        /// ContractorIdentifier is treated as this identifier only when it is exactly 11 characters
        /// long; any other length or null yields null.
        /// </summary>
        public string GetPesel()
        {
            if (ContractorIdentifier?.Length != 11) return null;
            return ContractorIdentifier;
        }
        /// <summary>
        /// Returns ContractorIdentifier only when it is exactly 10 characters long, so a single
        /// identifier feeds either GetNip or GetPesel but never both.
        /// </summary>
        public string GetNip()
        {
            
            if (ContractorIdentifier?.Length != 10) return null;
            return ContractorIdentifier;
        }
        /// <summary>
        /// Both flags are false when Positions is null or empty, because the null-conditional
        /// result is compared with true.
        /// </summary>
        public bool HasVatNpPositions => Positions?.Any(IsNonVatPosition) == true;
        public bool HasFiscalPositions => Positions?.Any(p => !IsNonVatPosition(p)) == true;

        /// <summary>
        /// Splits positions for printing. Positions with a code other than "NP" pass through
        /// unchanged. An "NP" position follows the company setting: zero adds a copy with code "ZW"
        /// to the fiscal list, packing adds a copy priced after discount to the returnable
        /// packaging list, and the other three settings, like any unlisted value, drop it.
        /// </summary>
        private FiscalizationPositions PrepareFiscalizationPositions(IEnumerable<IFiscalReceiptPosition> positions)
        {
            var fiscalPositions = new List<IFiscalReceiptPosition>();
            var returnablePackagingPositions = new List<IFiscalReceiptPosition>();

            foreach (var position in positions)
            {
                if (!IsNonVatPosition(position))
                {
                    fiscalPositions.Add(position);
                    continue;
                }

                switch (currentCompanyService.VatNpSettings)
                {
                    case LorvomexEnums.NonVatPositionSettings.zero:
                        fiscalPositions.Add(CreateFiscalPosition(position, "ZW"));
                        break;

                    case LorvomexEnums.NonVatPositionSettings.packingWithContainers:
                    case LorvomexEnums.NonVatPositionSettings.packingWithoutContainers:
                    case LorvomexEnums.NonVatPositionSettings.skip:
                        break;

                    case LorvomexEnums.NonVatPositionSettings.packing:
                        returnablePackagingPositions.Add(CreateFiscalPosition(position));
                        break;
                }
            }

            return new FiscalizationPositions(fiscalPositions, returnablePackagingPositions);
        }

        /// <summary>
        /// Case-insensitive match on the "NP" code; a null position or null code counts as not
        /// matching, so it is treated as fiscal.
        /// </summary>
        private static bool IsNonVatPosition(IFiscalReceiptPosition position)
        {
            return string.Equals(position?.VatRateCode, "NP", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Builds a printer position from source. When source is a ReceiptPosition and no code
        /// override is given, the price becomes the after-discount gross value divided by quantity,
        /// rounded by RoundQuantity; for example, 3 units at 9.00 after discount give 3.00.
        /// Otherwise the source price is kept and the override code, if any, replaces the source
        /// code.
        /// </summary>
        private static IFiscalReceiptPosition CreateFiscalPosition(IFiscalReceiptPosition source, string vatRateCode = null)
        {
            var fiscalPosition = new FiscalReceiptPosition(source);

            if (source is ReceiptPosition receiptPosition && vatRateCode is null)
            {
                fiscalPosition.Price = RoundQuantity(receiptPosition.ValueGrossAfterDiscount / receiptPosition.Quantity);
            }
            else
            {
                fiscalPosition.Price = source.Price;
            }


            fiscalPosition.VatRateCode = vatRateCode ?? source.VatRateCode;
            return fiscalPosition;
        }

        public IReceiptPositionList Positions
        {
            get
            {
                // On first access the list is resolved from the service provider and bound to this
                // document through Initialize; later calls return the same instance.
                if (_positions == null)
                {
                    _positions = _serviceProvider.GetService<IReceiptPositionList>() as ReceiptPositionList;
                    _positions = _positions.Initialize(this);
                }
                return _positions;
            }
        }


        private sealed partial class FiscalReceiptPosition : IFiscalReceiptPosition
        {
            /// <summary>
            /// Mutable copy of a position sent to the printer; CreateFiscalPosition overwrites its
            /// Price and VatRateCode after construction.
            /// </summary>
            public string VatRateCode { get; set; }
            public decimal VatRateValue { get; set; }
            public string ProductName { get; set; }
            public decimal Price { get; set; }
            public decimal DiscountValueGross { get; set; }
            public decimal Quantity { get; set; }
            public string FiscalName { get; set; }
        }

        /// <summary>
        /// Pairs the two lists PrepareFiscalizationPositions produces, which both print methods
        /// pass as separate arguments.
        /// </summary>
        private sealed record FiscalizationPositions(
            IReadOnlyList<IFiscalReceiptPosition> FiscalPositions,
            IReadOnlyList<IFiscalReceiptPosition> ReturnablePackagingPositions
        );

        /// <summary>
        /// Rebuilds both totals from zero on every call, using after-discount values; for example,
        /// a position of 100.00 discounted to 90.00 adds 90.00 to ValueGross and 10.00 to
        /// DiscountValueGross.
        /// </summary>
        protected void CalculateTotalSum()
        {
            ValueGross = decimal.Zero;
            DiscountValueGross = decimal.Zero;
            foreach (var item in Positions)
            {
                DiscountValueGross += item.ValueGross - item.ValueGrossAfterDiscount;
                ValueGross += item.ValueGrossAfterDiscount;
            }

            ReceiptChanged?.Invoke();

        }


        /// <summary>
        /// Marks the document fiscalized with a fixed number and the "DEMO" printer identifier
        /// without calling the printer service.
        /// </summary>
        public async Task<FiscalizationResult> FiscalizeAsyncDemo()
        {
            await Task.Run(() => 
            {
                Fiscalized = true;
                ReceiptNumber = 7777777;
                FiscalPrinterNumber = "DEMO";
            });

            return new FiscalizationResult(true, 7777777, "DEMO", null);
        }

        /// <summary>
        /// Opens the drawer before printing, so the drawer opens even when printing later fails.
        /// Positions are split by PrepareFiscalizationPositions, and the buyer identifier comes
        /// from GetNip or GetPesel.
        /// </summary>
        public async Task<FiscalizationResult> FiscalizeAsync()
        {
            try
            {
                await _fiscalPrinterService.OpenDrawer();
                var fiscalizationPositions = PrepareFiscalizationPositions(Positions.Select(x => x));

                var fiscalResult = await _fiscalPrinterService.PrintReceipt(
                    fiscalizationPositions.FiscalPositions.ToList(),
                    FiscalPayments.Select(x => (IFiscalReceiptPayment)x).ToList(),
                    GetNip(),
                    GetPesel(),
                    fiscalizationPositions.ReturnablePackagingPositions.ToList());

                // State changes only on explicit success; a null result or a failure leaves
                // Fiscalized, ReceiptNumber and FiscalPrinterNumber as they were.
                if (fiscalResult?.Succeded == true)
                {
                    Fiscalized = true;
                    ReceiptNumber = fiscalResult.Result.LastReceiptNumber;
                    FiscalPrinterNumber = fiscalResult.Result.IdentificationNumber;
                }

                if (fiscalResult?.Succeded == false && fiscalResult.Error is not null)
                {
                    _logger.LogError("Błąd podczas drukowania paragonu {0}:{1}", fiscalResult.Error.Number, fiscalResult.Error.Description);
                }

                // The error number is passed only on explicit failure; a null printer result gives
                // success false with no error number.
                return new FiscalizationResult(
                    fiscalResult?.Succeded ?? false,
                    ReceiptNumber, FiscalPrinterNumber,
                    fiscalResult?.Succeded == false ? fiscalResult.Error?.Number : null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas fiskalizacji dokumentu");
                return new FiscalizationResult(false, null, null, null);
            }
        }

        /// <summary>
        /// Prints an invoice from the response returned by SendInvoiceAsync, matching its positions
        /// to this document's positions by Guid. VAT rates are fetched through the mediator first,
        /// and a failed query throws into the catch block, which returns a failed result.
        /// </summary>
        public async Task<FiscalizationResult> FiscalizeInvoiceAsync(Server.Application.Features.Sales.Responses.IssueInvoiceCommandResponse model, string paymentForm)
        {
            try
            {
                var getVatRatesQuery = new RetrieveAllVatRatesQuery();
                var vatRates = await _mediator.Send(getVatRatesQuery);

                if (!vatRates.IsSuccess)
                {
                    throw new Exception("Nie udało się pobrać stawek VAT");

                }

                var productPositions = new List<IFiscalReceiptPosition>();
                foreach (var position in model.Positions)
                {
                    var anotherPosition = Positions.FirstOrDefault(x => x.Guid == position.Guid);
                    var fiscalPosition = new FiscalInvoicePosition() { FiscalName = position.Description };

                    // For a discounted matching position, the undiscounted price is printed and
                    // the discount is the document's gross value minus the invoice gross; for
                    // example, 50.00 against 45.00 gives 5.00. Otherwise the invoice price is used
                    // with no discount.
                    if (anotherPosition != null && anotherPosition.DiscountValueGross > 0)
                    {
                        fiscalPosition.Price = anotherPosition.Price;
                        fiscalPosition.DiscountValueGross = anotherPosition.ValueGross - position.GrossValue;
                    }
                    else
                    {
                        fiscalPosition.Price = position.PriceValue;
                    }
                    fiscalPosition.Quantity = position.Quantity;


                    fiscalPosition.VatRateCode = vatRates.Data?.VatRates?.FirstOrDefault(x => x.Id == position.VatRateId)?.Code;
                    // The stored rate value is divided by 100, so 8 becomes 0.08; when no rate
                    // matches VatRateId or the data is null, 0.23 is used while VatRateCode stays
                    // null.
                    fiscalPosition.VatRateValue = vatRates.Data?.VatRates?.FirstOrDefault(x => x.Id == position.VatRateId)?.Value / 100 ?? 0.23M;
                    fiscalPosition.VatValue = position.VatValuePln;


                    productPositions.Add(fiscalPosition);
                }

                var fiscalizationPositions = PrepareFiscalizationPositions(productPositions);

                IIdentifier taxId;
                // A non-empty contractor value from Pesel takes precedence; otherwise the NIP
                // value is used. Contractor must be set, or the exception ends in the catch block.
                if (string.IsNullOrEmpty(Contractor.Pesel))
                {
                    taxId = new NipIdentifier(Contractor.NIP);
                }
                else
                {
                    taxId = new PeselIdentifier(Contractor.Pesel);
                }

                
                await _fiscalPrinterService.OpenDrawer();

                var fiscalResult = await _fiscalPrinterService.PrintInvoice(
                    0,
                    new InvoiceContractor(Contractor.Name, taxId, Contractor.AddressFull),
                    model.DocumentNumber,
                    fiscalizationPositions.FiscalPositions.ToList(),
                    paymentForm,
                    fiscalizationPositions.ReturnablePackagingPositions.ToList());

                if (fiscalResult?.Succeded == false && fiscalResult.Error is not null)
                {
                    _logger.LogError("Błąd podczas drukowania faktury {0}:{1}", fiscalResult.Error.Number, fiscalResult.Error.Description);
                }

                // As in FiscalizeAsync, the stored number and printer identifier change only on
                // explicit success; SendFiscalizeInvoice depends on them.
                if (fiscalResult?.Succeded == true)
                {
                    Fiscalized = true;
                    ReceiptNumber = fiscalResult.Result.LastReceiptNumber;
                    FiscalPrinterNumber = fiscalResult.Result.IdentificationNumber;
                }

                return new FiscalizationResult(
                    fiscalResult?.Succeded ?? false,
                    ReceiptNumber, FiscalPrinterNumber,
                    fiscalResult?.Succeded == false ? fiscalResult.Error?.Number : null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas fiskalizacji dokumentu");
                return new FiscalizationResult(false, null, null, null);
            }
        }

        /// <summary>
        /// Builds an IssueReceiptCommand from the positions and Payments and puts it on the receipt
        /// queue instead of sending it directly. Positions are renumbered from 1 in order of No,
        /// and a failed enqueue is only logged as critical, not thrown.
        /// </summary>
        public async Task SendAsync()
        {
            var positions = new List<IssueReceiptCommand.Position>();
            var payments = new List<IssueReceiptCommand.Payment>();

            var cnt = 1;
            foreach (var item in Positions.OrderBy(x => x.No))
            {

                var p = new IssueReceiptCommand.Position
                {
                    Guid = item.Guid,
                    No = cnt++,
                    ProductId = item.ProductId,
                    VatRateId = item.VatRate,
                    UserQuantity = item.Quantity,
                    UserUnit = item.UnitOfMeasure,
                    PriceGross = item.ValueGrossAfterDiscount.Equals(item.ValueGross)
                        ? item.Price
                        : RoundQuantity(item.ValueGrossAfterDiscount / item.Quantity),
                    ValueGross = item.ValueGrossAfterDiscount
                };

                // VAT is extracted from the gross value as gross × rate / (1 + rate); for example,
                // 123.00 at 0.23 gives 23.00 VAT and 100.00 net.
                p.ValueVat = RoundValue(p.ValueGross * item.VatRateValue / (1 + item.VatRateValue));
                p.ValueNet = p.ValueGross - p.ValueVat;

                positions.Add(p);

            }

            foreach (var item in Payments)
            {
                
                var p = new IssueReceiptCommand.Payment
                {
                    PaymentType = item.PaymentType,
                    PaymentValue = item.PaymentValue,
                    AdditionalPaymentMethodId = item.AdditionalPaymentMethodId,
                    GiftCardReleaseId = item.GiftCardReleaseId
                };

                payments.Add(p);
            }

            // Per-position rounding can make a rate's VAT sum differ from the VAT of the rate's
            // summed gross. For example, if three 1.00 positions at 0.23 each round to 0.19 (0.57
            // in total) while the group rounds to 0.56, the 0.01 difference is taken off the first
            // position with the largest gross value. Zero-rate positions are skipped.
            foreach (var item in Positions.Where(x => x.VatRateValue > 0).GroupBy(x => new { x.VatRate, x.VatRateValue }))
            {
                var expected = RoundValue(item.Sum(x => x.ValueGrossAfterDiscount) * item.Key.VatRateValue / (1 + item.Key.VatRateValue));

                var vatRates = positions.Where(x => x.VatRateId == item.Key.VatRate).ToList();
                var vatDifference = vatRates.Sum(x => x.ValueVat) - expected;

                if (vatDifference != 0)
                {
                    var posToCorrect = vatRates.FirstOrDefault(x => x.ValueGross == vatRates.Max(y => y.ValueGross));

                    posToCorrect.ValueVat -= vatDifference;
                    // Net is recomputed from the corrected VAT so that net plus VAT still equals
                    // gross for that position.
                    posToCorrect.ValueNet = posToCorrect.ValueGross - posToCorrect.ValueVat;
                }
            }


            var issueCommand = new IssueReceiptCommand
            {
                Guid = Guid,
                Buyer = new IssueReceiptCommand.Contractor
                {
                    Id = Contractor?.Id,
                    Nip = GetNip(),
                    Pesel = GetPesel(),
                },

                IssueDateUtc = DateTime.Now,
                FiscalNumber = ReceiptNumber ?? 0,
                FiscalPrinterNumber = FiscalPrinterNumber ?? string.Empty,
                ClientCardNumber = ClientCardNumber ?? string.Empty,

                Payments = payments,

                ValueNet = positions.Sum(x => x.ValueNet),
                ValueVat = positions.Sum(x => x.ValueVat),
                ValueGross = positions.Sum(x => x.ValueGross),
                Positions = positions,
                PriceType = currentCompanyService.SalePriceType
            };

            if(!await _receiptQueueService.EnqueueReceipt(issueCommand))
            {
                _logger.LogCritical($"Nie udało się zapisać do kolejki dokumentu {issueCommand.FiscalNumber} ze stanowiska {issueCommand.FiscalPrinterNumber}");
            }

        }

        /// <summary>
        /// Builds an IssueInvoiceCommand with the same position, payment and VAT-correction rules
        /// as SendAsync but sends it through the mediator at once. On success it stores the
        /// returned Id, which SendFiscalizeInvoice needs, and records a local copy marked Sent. It
        /// returns result.Data even when sending fails, and null after an exception.
        /// </summary>
        public async Task<IssueInvoiceCommandResponse?> SendInvoiceAsync()
        {
            try
            {
                var positions = new List<IssueInvoiceCommand.Position>();
                var payments = new List<IssueInvoiceCommand.Payment>();

                var cnt = 1;
                foreach (var item in Positions.OrderBy(x => x.No))
                {
                    var p = new IssueInvoiceCommand.Position
                    {
                        Guid = item.Guid,
                        No = cnt++,
                        ProductId = item.ProductId,
                        VatRateId = item.VatRate,
                        UserQuantity = item.Quantity,
                        UserUnit = item.UnitOfMeasure,
                        PriceGross = item.ValueGrossAfterDiscount.Equals(item.ValueGross)
                            ? item.Price
                            : RoundQuantity(item.ValueGrossAfterDiscount / item.Quantity),
                        ValueGross = item.ValueGrossAfterDiscount
                    };

                    p.ValueVat = RoundValue(p.ValueGross * item.VatRateValue / (1 + item.VatRateValue));
                    p.ValueNet = p.ValueGross - p.ValueVat;

                    positions.Add(p);
                }


                foreach (var item in Payments)
                {
                    var p = new IssueInvoiceCommand.Payment
                    {
                        PaymentType = item.PaymentType,
                        PaymentValue = item.PaymentValue,
                        AdditionalPaymentMethodId = item.AdditionalPaymentMethodId,
                        GiftCardReleaseId = item.GiftCardReleaseId
                    };

                    payments.Add(p);
                }

                foreach (var item in Positions.Where(x => x.VatRateValue > 0).GroupBy(x => new { x.VatRate, x.VatRateValue }))
                {
                    var expected = RoundValue(item.Sum(x => x.ValueGrossAfterDiscount) * item.Key.VatRateValue / (1 + item.Key.VatRateValue));

                    var vatRates = positions.Where(x => x.VatRateId == item.Key.VatRate).ToList();
                    var vatDifference = vatRates.Sum(x => x.ValueVat) - expected;

                    if (vatDifference != 0)
                    {
                        var posToCorrect = vatRates.FirstOrDefault(x => x.ValueGross == vatRates.Max(y => y.ValueGross));

                        // When no position can be corrected, the group's difference is left in
                        // place.
                        if (posToCorrect is null) continue;

                        posToCorrect.ValueVat -= vatDifference;
                        posToCorrect.ValueNet = posToCorrect.ValueGross - posToCorrect.ValueVat;
                    }
                }

                var issueCommand = new IssueInvoiceCommand
                {
                    Guid = Guid,
                    IssueDateUtc = DateTime.Now,
                    Buyer = new IssueInvoiceCommand.Contractor { Id = Contractor.Id },
                    ClientCardNumber = ClientCardNumber ?? string.Empty,

                    ValueNet = positions.Sum(x => x.ValueNet),
                    ValueGross = positions.Sum(x => x.ValueGross),
                    ValueVat = positions.Sum(x => x.ValueVat),

                    PriceType = currentCompanyService.SalePriceType,

                    Payments = payments,
                    Positions = positions
                };

                var result = await _mediator.Send(issueCommand);
                if (result.IsSuccess)
                {
                    Id = result.Data.Id;

                    // The local copy is mapped from the command just sent and given the number
                    // assigned by the server; a failure to save it is only logged and does not
                    // change the returned value.
                    var docCommand = _mapper.Map<AppReceipts.Commands.AddNewSaleDocumentCommand>(issueCommand);
                    docCommand.DocumentNumber = result.Data?.DocumentNumber;
                    docCommand.State = AppReceipts.SaleDocumentSendState.Sent;
                    docCommand.LastProcessingDate = DateTime.Now;

                    var res = await _mediator.Send(docCommand);

                    if (!res.IsSuccess)
                    {
                        _logger.LogError($"Nie udało się zapisać faktury {result.Data?.DocumentNumber} do lokalnej bazy {res.Messages.JoinToString()}");
                    }

                }
                else
                    _logger.LogError($"Nie udało się wysłać dokumentu {result.Messages.JoinToString()}");



                return result.Data;
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Błąd podczas wysyłania faktury");
                return null;
            }
        }

        /// <summary>
        /// Reports the fiscal number to the server only after both FiscalizeInvoiceAsync (which
        /// sets ReceiptNumber) and SendInvoiceAsync (which sets Id) have succeeded; otherwise it
        /// logs a warning and returns false without sending.
        /// </summary>
        public async Task<bool> SendFiscalizeInvoice()
        {
            if (ReceiptNumber is null)
            {
                _logger.LogWarning("Podjęto próbę zmiany statusu fiskalizacji faktury, która nie została uprzednio zafiskalizowana");
                return false;
            }

            if (Id is null)
            {
                _logger.LogWarning("Podjęto próbę zmiany statusu fiskalizacji faktury, która nie została uprzednio wysłana do Lorvomex Handel");
                return false;
            }

            var command = new FiscalizeInvoiceCommand(ReceiptNumber.Value, FiscalPrinterNumber) { Id = Id.Value };
            var result = await _mediator.Send(command);

            return result.IsSuccess;
        }

        /// <summary>
        /// Sends positions with their own No values, not renumbered, and with no prices or
        /// payments; a missing contractor is sent as Id 0. The mediator task is returned without
        /// being awaited.
        /// </summary>
        public Task<IResult<IssueWarehouseDocumentCommandResponse>> SendWarehouseDocumentAsync()
        {
            var issueCommand = new IssueWarehouseDocumentCommand
            {
                Guid = Guid,
                IssueDateUtc = DateTime.UtcNow,
                Buyer = new IssueWarehouseDocumentCommand.Contractor { Id = Contractor?.Id ?? 0 },
                Positions = Positions.Select(position => new IssueWarehouseDocumentCommand.Position
                {
                    Guid = position.Guid,
                    No = position.No,
                    ProductId = position.ProductId,
                    UserQuantity = position.Quantity,
                    UserUnit = position.UnitOfMeasure
                })
                .ToList()
            };

            return _mediator.Send(issueCommand);
        }

        public void PrepareCardPayment()
        {
            PreparePayment(AppEnums.PaymentType.Card, ValueGross);
        }

        /// <summary>
        /// Cash may be given above the total: the fiscal entry carries the tendered amount while
        /// the settlement entry carries ValueGross; for example, 50.00 tendered on 47.50 gives
        /// fiscal 50.00 and payment 47.50.
        /// </summary>
        public void PrepareCashPayment(decimal? cashValue = null)
        {
            PreparePayment(AppEnums.PaymentType.Cash, cashValue ?? ValueGross);
        }

        public void PrepareAdditionalPayment(int additionalPaymentMethodId)
        {
            PreparePayment(AppEnums.PaymentType.Additional, ValueGross, additionalPaymentMethodId: additionalPaymentMethodId);
        }

        public void PrepareGiftCardPayment(int giftCardReleaseId)
        {
            PreparePayment(AppEnums.PaymentType.GiftCard, ValueGross, giftCardReleaseId: giftCardReleaseId);
        }

        /// <summary>
        /// Replaces any earlier payments with a single entry in each list; only the fiscal amount
        /// can differ from ValueGross.
        /// </summary>
        private void PreparePayment(
            AppEnums.PaymentType paymentType,
            decimal fiscalValue,
            int? additionalPaymentMethodId = null,
            int? giftCardReleaseId = null)
        {
            FiscalPayments.Clear();
            FiscalPayments.Add(new ReceiptFiscalPayment(paymentType, fiscalValue));

            Payments.Clear();
            Payments.Add(new ReceiptPayment(paymentType, ValueGross)
            {
                AdditionalPaymentMethodId = additionalPaymentMethodId,
                GiftCardReleaseId = giftCardReleaseId
            });
        }

        /// <summary>
        /// Allocates against the remaining total in a fixed order: Card, GiftCard, Additional, then
        /// Cash, whatever the input order. An entry is taken only while the remainder is above
        /// zero. Additional entries are capped at the remainder in both lists; cash is capped only
        /// in Payments. For example, with a total of 100.00, card 30.00 and cash 100.00, the card
        /// takes 30.00, then cash is fiscal 100.00 and payment 70.00.
        /// </summary>
        public void PrepareCombinedPayments(List<CombinedPaymentDto> payments)
        {
            var realFiscal = ValueGross;

            Payments.Clear();
            FiscalPayments.Clear();


            foreach (var item in payments.Where(x => x.PaymentType == AppEnums.PaymentType.Card))
            {
                if (realFiscal > 0)
                {
                    FiscalPayments.Add(new ReceiptFiscalPayment(item.PaymentType, item.PaymentValue));
                    Payments.Add(new ReceiptPayment(item.PaymentType, item.PaymentValue));

                    realFiscal -= item.PaymentValue;
                }
            }

            foreach (var item in payments.Where(x => x.PaymentType == AppEnums.PaymentType.GiftCard))
            {
                if (realFiscal > 0)
                {
                    FiscalPayments.Add(new ReceiptFiscalPayment(item.PaymentType, item.PaymentValue));
                    Payments.Add(new ReceiptPayment(item.PaymentType, item.PaymentValue) { GiftCardReleaseId = item.GiftCardReleaseId });

                    realFiscal -= item.PaymentValue;
                }
            }

            foreach (var item in payments.Where(x => x.PaymentType == AppEnums.PaymentType.Additional))
            {
                if (realFiscal > 0)
                {
                    FiscalPayments.Add(new ReceiptFiscalPayment(item.PaymentType, Math.Min(realFiscal, item.PaymentValue)));
                    Payments.Add(new ReceiptPayment(item.PaymentType, Math.Min(realFiscal, item.PaymentValue)) { AdditionalPaymentMethodId = item.AdditionalPaymentMethodId });

                    realFiscal -= item.PaymentValue;
                }
            }

            foreach (var item in payments.Where(x => x.PaymentType == AppEnums.PaymentType.Cash))
            {
                if (realFiscal > 0)
                {
                    FiscalPayments.Add(new ReceiptFiscalPayment(item.PaymentType, item.PaymentValue));
                    Payments.Add(new ReceiptPayment(item.PaymentType, Math.Min(realFiscal, item.PaymentValue)));

                    realFiscal -= item.PaymentValue;
                }
            }
        }

        public async Task PrintCardConfirmation(TerminalPaymentDetails terminalPaymentDetails, bool clientCopy)
        {
            // Nothing is printed for null details, a cancelled transaction, or an unknown reader
            // with no masked card number; && binds tighter than ||, so the last two conditions
            // form one case.
            if (terminalPaymentDetails is null || terminalPaymentDetails.TransactionResult == TransactionResult.Cancelled || terminalPaymentDetails.CardReaderType == CardReaderType.Unknown && string.IsNullOrEmpty(terminalPaymentDetails.MaskedCardNumber))
                return;

            if (clientCopy)
            {
                await _fiscalPrinterService.PrintTerminalPaymentClient(terminalPaymentDetails);
            }

            // The seller copy is always printed once the checks pass, and it is flagged for a
            // signature only when authorization was signature based.
            var sign = terminalPaymentDetails.AuthorizationMethod == AuthorizationMethod.SignatureBased;

            await _fiscalPrinterService.PrintTerminalPaymentSeller(terminalPaymentDetails, sign);
        }

        #region IDisposable method

        /// <summary>
        /// Guards Dispose so the bus handlers are unregistered at most once.
        /// </summary>
        private bool disposedValue;


        protected virtual void Dispose(bool disposing)
        {
            if (!disposedValue)
            {
                if (disposing)
                {
                    // Unregistering stops this document from reacting to position events after
                    // disposal.
                    _eventBus.UnRegister<ReceiptPositionChangedEvent>(ReceiptPositionChanged);
                    _eventBus.UnRegister<ReceiptPositionAddedEvent>(ReceiptPositionAdded);
                    _eventBus.UnRegister<ReceiptPositionRemovedEvent>(ReceiptPositionRemoved);
                }


                disposedValue = true;
            }
        }
        public void Dispose()
        {
            Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }

        #endregion


    }
}
