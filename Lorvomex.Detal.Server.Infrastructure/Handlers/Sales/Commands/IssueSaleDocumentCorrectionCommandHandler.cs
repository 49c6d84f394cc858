/*
 * Issues a correction to an already-issued sale document (receipt or invoice) inside one
 * serializable database scope, and returns the correction id and the refund amount. Handle checks
 * the current user and workstation, then CreateCorrection does the work in order: it loads and
 * verifies the source document, scales the chosen source positions down to the returned
 * quantities, and issues a warehouse correction for product lines. It then issues the sale
 * correction, rebuilds the RLKS links and adds a negative refund payment once the registry check
 * passes. The scope is committed only after every step succeeds. Each domain exception is mapped
 * to an ErrorCode result, and nothing escapes Handle as an exception.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Infrastructure.Adapters;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

using DocumentCharacter = Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums.DocumentCharacter;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Commands
{ // Opakowane w unit of work

    /// <summary>
    /// MediatR handler for IssueSaleDocumentCorrectionCommand; all its state is injected and
    /// read-only, so per-call data travels only through locals and method arguments.
    /// </summary>
    internal class IssueSaleDocumentCorrectionCommandHandler : IRequestHandler<IssueSaleDocumentCorrectionCommand, IResult<IssueSaleDocumentCorrectionCommandResponse>>
    {
        private readonly ILogger<IssueSaleDocumentCorrectionCommandHandler> logger;
        /// <summary>
        /// Opens the transaction scope and runs every raw SQL statement and procedure in this
        /// handler.
        /// </summary>
        private readonly IDapperRepository dapperRepository;
        private readonly ICurrentAppUserService currentUserService;
        private readonly ICurrentWorkstationService currentWorkstationService;
        private readonly ISaleDocumentRepository saleDocumentRepository;
        private readonly IReceiptStorage receiptStorage;
        private readonly IInvoiceStorage invoiceStorage;
        private readonly IWarehouseDocumentCorrectionStorage warehouseDocumentCorrectionStorage;
        private readonly IWarehouseDocumentCorrectionRepository warehouseDocumentCorrectionRepository;
        private readonly IPaymentStorage paymentStorage;
        private readonly IPaymentFactory paymentFactory;
        /// <summary>
        /// Supplies the per-workstation settings from which the refund payment settings are
        /// resolved.
        /// </summary>
        private readonly IWorkstationCache workstationCache;

        public IssueSaleDocumentCorrectionCommandHandler(
            ILogger<IssueSaleDocumentCorrectionCommandHandler> logger,
            IDapperRepository dapperRepository,
            ICurrentAppUserService currentPrincipalService,
            ICurrentWorkstationService currentWorkstationService,
            ISaleDocumentRepository saleDocumentRepository,
            IReceiptStorage receiptStorage,
            IInvoiceStorage invoiceStorage,
            IWarehouseDocumentCorrectionStorage warehouseDocumentCorrectionStorage,
            IWarehouseDocumentCorrectionRepository warehouseDocumentCorrectionRepository,
            IPaymentStorage paymentStorage,
            IPaymentFactory paymentFactory,
            IWorkstationCache workstationCache)
        {
            this.logger = logger;
            this.dapperRepository = dapperRepository;
            // The parameter is named currentPrincipalService but is stored as currentUserService.
            this.currentUserService = currentPrincipalService;
            this.currentWorkstationService = currentWorkstationService;
            this.saleDocumentRepository = saleDocumentRepository;
            this.receiptStorage = receiptStorage;
            this.invoiceStorage = invoiceStorage;
            this.warehouseDocumentCorrectionStorage = warehouseDocumentCorrectionStorage;
            this.warehouseDocumentCorrectionRepository = warehouseDocumentCorrectionRepository;
            this.paymentStorage = paymentStorage;
            this.paymentFactory = paymentFactory;
            this.workstationCache = workstationCache;
        }

        /// <summary>
        /// Returns a failed result rather than throwing: each catch maps one exception type to an
        /// ErrorCode, and the final catch turns anything else into INTERAL_ERROR.
        /// </summary>
        public async Task<IResult<IssueSaleDocumentCorrectionCommandResponse>> Handle(
            IssueSaleDocumentCorrectionCommand request,
            CancellationToken cancellationToken)
        {
            try
            {
                // Serializable isolation holds the source document, the warehouse documents and
                // the payment registry steady across all of CreateCorrection's reads and writes.
                using var scope = await dapperRepository.BeginScope(IsolationLevel.Serializable);
                {
                    var currentPrincipal = currentUserService.User();

                    // The early returns here and below leave the scope without calling Commit, so
                    // nothing has been written yet when they happen.
                    if (currentPrincipal == null)
                    {
                        return Result<IssueSaleDocumentCorrectionCommandResponse>
                            .Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
                    }

                    var currentWorkstation = currentWorkstationService.Workstation();

                    if (currentWorkstation == null)
                    {
                        return Result<IssueSaleDocumentCorrectionCommandResponse>
                            .Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
                    }

                    (int correctionDocumentId, decimal refundValue) = await CreateCorrection(request, currentPrincipal.Id, currentPrincipal.UserName, currentWorkstation.Id, cancellationToken);

                    // Commit runs only after CreateCorrection returns; any exception thrown inside
                    // it skips this line and reaches the catches below with the scope uncommitted.
                    scope.Commit();

                    return Result<IssueSaleDocumentCorrectionCommandResponse>.Success(new IssueSaleDocumentCorrectionCommandResponse(request.SaleDocumentId, correctionDocumentId, refundValue));
                }
            }
            catch (WorkStationNotRecognizableException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.UNAUTHORIZED);
            }
            catch (SaleDocumentNotFoundException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.NOT_FOUND);
            }
            catch (SaleDocumentNotIssuedException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.SALE_DOCUMENT_NOT_ISSUED);
            }
            catch (WarehouseDocumentNotIssuedException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.WAREHOUSE_DOCUMENT_NOT_ISSUED);
            }
            catch (WarehouseDocumentAlreadyCorrectedException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.SALE_DOCUMENT_ALREADY_CORRECTED);
            }
            catch (InvalidOperationException ex)
            {
                // Validation failures from BuildCorrectedPositions and the invoice-without-buyer
                // check arrive here as InvalidOperationException.
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.FAILED_VALIDATION);
            }
            catch (ErrorInMinusBalanceException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.WITHDRAWAL_IN_MINUS);
            }
            catch (ErrorWithdrawalExceededLimitException ex)
            {
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.WITHDRAWAL_EXCEED_LIMIT);
            }
            catch (Exception ex)
            {
                // This also catches the ArgumentException that ToDictionary throws on duplicate
                // source position ids, and the exception RetrieveBuyer throws when no contractor
                // is found.
                return Result<IssueSaleDocumentCorrectionCommandResponse>.Fail(ex.Message, ErrorCode.INTERAL_ERROR);
            }
        }

        /// <summary>
        /// Returns the sale correction id, or -1 if the source character is neither Receipt nor
        /// Invoice, together with the gross refund total, which equals the sum of the rounded
        /// position values. The order matters: the correction documents must exist before links are
        /// made, and the payment check runs last, so a registry failure throws after the documents
        /// were issued but before any commit.
        /// </summary>
        private async Task<(int, decimal)> CreateCorrection(
            IssueSaleDocumentCorrectionCommand request,
            int userId,
            string userName,
            int workstationId,
            CancellationToken cancellationToken)
        {
            logger.LogInformation("Rozpoczęto przetwarzanie korekty dokumentu sprzedaży {id}", request.SaleDocumentId);

            var existingSaleDocument = await saleDocumentRepository.RetrieveSaleDocumentFromXML(request.SaleDocumentId, userId, cancellationToken);

            logger.LogInformation("Weryfikacja dokumentu sprzedaży {id}", request.SaleDocumentId);

            // Throws SaleDocumentNotFoundException or SaleDocumentNotIssuedException, which Handle
            // maps to NOT_FOUND and SALE_DOCUMENT_NOT_ISSUED.
            VerifySaleDocument(existingSaleDocument, request.SaleDocumentId);

            IReadOnlyList<CorrectedPosition> correctedPositions = BuildCorrectedPositions(existingSaleDocument, request.Positions);
            // The refund is the gross sum of the scaled positions; for example, lines worth 25.00
            // and 12.50 give 37.50, which later becomes a payment of -37.50.
            decimal refundValue = correctedPositions.Sum(x => x.ValueGross);
            // Card maps to a card payment; every other refund type falls back to cash.
            AppEnums.PaymentType refundPaymentType = request.RefundType == AppEnums.RefundType.Card 
                ? AppEnums.PaymentType.Card 
                : AppEnums.PaymentType.Cash;
            var paymentSettings = SalePaymentSettingsResolver.ResolveForCorrection(
                await workstationCache.GetSettings(workstationId),
                request.RefundType);
            // Only Product lines go back to the warehouse, each keyed by its source position id
            // with the requested return quantity.
            List<WarehouseDocumentCorrectionPosition> warehouseReturnPositions = request.Positions
                .Where(x => x.ProductType == LorvomexEnums.ProductType.Product)
                .Select(x => new WarehouseDocumentCorrectionPosition(x.SourcePositionId, x.ReturnQuantity))
                .ToList();
            bool shouldIssueWZCorrection = warehouseReturnPositions.Count > 0;
            int warehouseDocumentId = 0;
            int warehouseDocumentCorrectionId = 0;
            // A missing buyer or a blank NIP yields two empty strings.
            var (nip, pesel) = SplitNipAndPesel(existingSaleDocument.Buyer?.Nip);

            logger.LogInformation("Rozpoczęto wystawianie korekty WZ do dokumentu sprzedaży {id}", request.SaleDocumentId);

            // A WZ correction is generated only when at least one Product line is returned; it
            // yields both the original warehouse document id and the new correction's id.
            if (shouldIssueWZCorrection) {
                (warehouseDocumentId, warehouseDocumentCorrectionId) = await warehouseDocumentCorrectionStorage.GenerateWzCorrectionForSaleDocument(
                    request.SaleDocumentId,
                    userId,
                    userName,
                    warehouseReturnPositions);
            }
            else if (request.Positions.Any(x => x.ProductType != LorvomexEnums.ProductType.Service && x.ProductType != LorvomexEnums.ProductType.Demand)) {
                warehouseDocumentId = (await warehouseDocumentCorrectionRepository.RetrieveWarehouseDocumentByIdDkAsync(request.SaleDocumentId)).Id;
            }

            // Removes the existing RLKS rows tied, through hm.dp rows whose super equals the
            // source document id, to the sale document. This runs before the new links below are
            // created.
            await dapperRepository.ExecuteCommandAsync(@"	DELETE rlks
	FROM hm.RLKS rlks
	INNER JOIN hm.dp dp ON dp.id = rlks.iddp
	WHERE dp.super = @saleDocumentId",
                new List<SqlParameter>().AddParameter("@saleDocumentId", SqlDbType.Int, request.SaleDocumentId));

            logger.LogInformation("Rozpoczęto wystawianie korekty do dokumentu sprzedaży {id}", request.SaleDocumentId);

            // These sentinels survive if the character matches neither branch below; the linking
            // block then skips itself because of its saleDocumentCorrectionId > 0 check.
            int saleDocumentCorrectionId = -1;
            string saleDocumentCode = string.Empty;
            Guid saleDocumentGuid = Guid.Empty;

            if (existingSaleDocument.Character == DocumentCharacter.Receipt)
            {
                var cmd = new ReceiptCorrection(
                    request.Guid == Guid.Empty ? Guid.NewGuid() : request.Guid, 
                    userId,
                    existingSaleDocument.Id,
					existingSaleDocument.DocumentNumber,
                    request.CorrectionReason,
                    existingSaleDocument.FiscalNumber ?? 0,
                    existingSaleDocument.FiscalPrinterNumber,
                    request.IssueDateUtc == default ? DateTime.Now : request.IssueDateUtc,
                    existingSaleDocument.BuyerId is not null ? await RetrieveBuyer(existingSaleDocument.BuyerId.Value) : null,
                    nip,
                    pesel,
                    correctedPositions.Sum(x => x.ValueNet),
                    correctedPositions.Sum(x => x.ValueVat),
                    correctedPositions.Sum(x => x.ValueGross),
                    existingSaleDocument.PriceType,
                    existingSaleDocument.Character,
                    correctedPositions,
                    existingSaleDocument.OperationDate,
                    paymentSettings);

                IssuedReceiptCorrection entity = await receiptStorage.IssueReceiptCorrection(cmd);

                saleDocumentCorrectionId = entity.Number.Id;
                saleDocumentCode = entity.Number.DocumentCode;
                saleDocumentGuid = entity.Guid;
            }

            if (existingSaleDocument.Character == DocumentCharacter.Invoice)
            {
                // An invoice correction needs a buyer; this throws an InvalidOperationException
                // that Handle reports as FAILED_VALIDATION.
                if (!existingSaleDocument.BuyerId.HasValue) {
                    throw new InvalidOperationException("Nie można wystawić korekty faktury bez kontrahenta.");
                }

                var cmd = new InvoiceCorrection(
                    request.Guid == Guid.Empty ? Guid.NewGuid() : request.Guid,
                    userId,
                    existingSaleDocument.Id,
					existingSaleDocument.DocumentNumber,
                    request.CorrectionReason,
                    request.IssueDateUtc == default ? DateTime.Now : request.IssueDateUtc,
                    await RetrieveBuyer(existingSaleDocument.BuyerId.Value),
                    correctedPositions.Sum(x => x.ValueNet),
                    correctedPositions.Sum(x => x.ValueVat),
                    correctedPositions.Sum(x => x.ValueGross),
                    existingSaleDocument.PriceType,
                    existingSaleDocument.Character,
                    correctedPositions,
                    existingSaleDocument.OperationDate,
                    paymentSettings);

                IssuedInvoiceCorrection entity = await invoiceStorage.IssueInvoiceCorrection(cmd);

                saleDocumentCorrectionId = entity.Number.Id;
                saleDocumentCode = entity.Number.DocumentCode;
                saleDocumentGuid = entity.Guid;
            }

            // Receives whichever correction id the branch above produced.
            await saleDocumentRepository.CopyOwnFieldsForLinkedDocsAsync(saleDocumentCorrectionId);

            // Create relation between the correction document, WZ and KW

            if (warehouseDocumentId > 0)
            {
                // Finds the po row joining the sale document's tr row to the warehouse document's
                // tr row; the owner_base filters pick out which kind of owner each tr row belongs
                // to.
                int operationId = await dapperRepository.ExecuteCommandIntAsync(@"	SELECT po.id
	FROM hm.po po
	INNER JOIN hm.tr trDK ON trDK.owner_id = @saleDocumentId AND trDK.owner_base = 16 AND po.id1 = trDK.id
	INNER JOIN hm.tr trMG ON trMG.owner_id = @warehouseDocumentId AND trMG.owner_base = 33 AND po.id2 = trMG.id",
                    new List<SqlParameter>()
                    .AddParameter("@warehouseDocumentId", SqlDbType.Int, warehouseDocumentId)
                    .AddParameter("@saleDocumentId", SqlDbType.Int, request.SaleDocumentId)
                );

                // Links are created only when both the operation row and the sale correction
                // exist.
                if (operationId > 0 && saleDocumentCorrectionId > 0)
                {
                    // Links the correction to the original warehouse document under the found
                    // operation.
                    await dapperRepository.ExecuteCommandAsync(@"	exec hm.hm_RLKS_UtworzPowiazanieDKMG @saleDocumentCorrectionId,@warehouseDocumentId,@operationId,0,0",
                        new List<SqlParameter>()
                        .AddParameter("@saleDocumentCorrectionId", SqlDbType.Int, saleDocumentCorrectionId)
                        .AddParameter("@warehouseDocumentId", SqlDbType.Int, warehouseDocumentId)
                        .AddParameter("@operationId", SqlDbType.Int, operationId)
                    );

                    // A second link to the WZ correction is added only when one was actually
                    // generated in this call.
                    if (shouldIssueWZCorrection && warehouseDocumentCorrectionId > 0) {
                        await dapperRepository.ExecuteCommandAsync(@"	exec hm.hm_RLKS_UtworzPowiazanieDKMG @saleDocumentCorrectionId,@warehouseDocumentCorrectionId,@operationId,0,0",
                            new List<SqlParameter>()
                            .AddParameter("@saleDocumentCorrectionId", SqlDbType.Int, saleDocumentCorrectionId)
                            .AddParameter("@warehouseDocumentCorrectionId", SqlDbType.Int, warehouseDocumentCorrectionId)
                            .AddParameter("@operationId", SqlDbType.Int, operationId)
                        );
                    }

                    // Clears the flag on the operation row once its links are in place.
                    await dapperRepository.ExecuteCommandAsync(@"	UPDATE po SET
		po.flag = 0
	FROM hm.po po
	WHERE po.id = @operationId",
                        new List<SqlParameter>().AddParameter("@operationId", SqlDbType.Int, operationId));
                }
            }

            // Sets the status of the source document's tr rows (owner_base 16) to 32 whether or
            // not any warehouse linking happened.
            await dapperRepository.ExecuteCommandAsync(@"UPDATE tr SET
	tr.status = 32
FROM hm.tr tr
WHERE tr.owner_id = @saleDocumentId AND tr.owner_base = 16",
                new List<SqlParameter>().AddParameter("@saleDocumentId", SqlDbType.Int, request.SaleDocumentId));

            logger.LogInformation("Rozpoczęto wystawianie płatności do dokumentu sprzedaży o id {Id}", saleDocumentCorrectionId);

            // The payment amount is the negated refund, dated with today's local date and tied to
            // the correction's id and code.
            SaleDocumentPayment correctionPayment = await paymentFactory.CreateForSaleDocumentCorrection(
                    userId,
                    refundPaymentType,
                    -refundValue,
                    saleDocumentCorrectionId,
                    saleDocumentCode, DateTime.Now.Date, workstationId);

            // The registry check runs on the payment before anything is issued; either failing
            // status throws, the payment is skipped and Handle never commits.
            AppEnums.PaymentStatus paymentExceed = await VerifyInMinus(correctionPayment);

            if (paymentExceed == AppEnums.PaymentStatus.IssuedInMinus)
            {
                logger.LogError("Wystawienie korekty dokumentu sprzedaży spowodowałoby utworzenie minusowego stanu rejestru");
                throw new ErrorInMinusBalanceException("Wystawienie korekty dokumentu sprzedaży spowodowałoby utworzenie minusowego stanu rejestru");
            }

            if (paymentExceed == AppEnums.PaymentStatus.IssuedExceededLimit)
            {
                logger.LogError("Wystawienie korekty dokumentu sprzedaży spowodowałoby przekroczenie limitu kredytu rejestru");
                throw new ErrorWithdrawalExceededLimitException("Wystawienie korekty dokumentu sprzedaży spowodowałoby przekroczenie limitu kredytu rejestru");
            }

            // The payment is attached by the correction's Guid, which is Guid.Empty if neither
            // branch above ran.
            await paymentStorage.IssuePayments(
                saleDocumentGuid,
                new List<SaleDocumentPayment>() { correctionPayment });

            return (saleDocumentCorrectionId, refundValue);
        }

        /// <summary>
        /// Passes the payment's registry id and signed value to the stored procedure and returns
        /// its PaymentStatus; CreateCorrection treats IssuedInMinus and IssuedExceededLimit as
        /// failures.
        /// </summary>
        private Task<AppEnums.PaymentStatus> VerifyInMinus(SaleDocumentPayment withdrawal) =>
            dapperRepository.ExecuteProcedureAsync<AppEnums.PaymentStatus>("pos.PublishWithdrawalCommand_VerifyInMinus",
                new List<SqlParameter>()
                .AddParameter(new SqlParameter("@PaymentRegistryId", SqlDbType.Int) { Value = withdrawal.PaymentRegistry })
                .AddParameter(new SqlParameter("@PaymentValue", SqlDbType.Decimal) { Value = withdrawal.PaymentValue }));

        /// <summary>
        /// Checks the requested lines against the source and scales each source line by
        /// returnQuantity / sourceQuantity. For example, a source line of 4 units worth 100.00
        /// gross with 1 unit returned gives ratio 0.25, gross 25.00 and RecordQuantity 2 scaled to
        /// 0.5, each rounded by Calculator.
        /// </summary>
        private static IReadOnlyList<CorrectedPosition> BuildCorrectedPositions(
            XmlSaleDocument existingSaleDocument,
            IReadOnlyList<IssueSaleDocumentCorrectionCommand.Position> requestedPositions)
        {
            // A null or empty request list is rejected before the source is touched.
            if (requestedPositions == null || requestedPositions.Count == 0)
            {
                throw new InvalidOperationException("Korekta musi zawierać co najmniej jedną pozycję.");
            }

            // A null Positions collection on the source is treated as a validation error.
            Dictionary<int, XmlSalePosition> sourcePositions = existingSaleDocument.Positions?.ToDictionary(x => x.Id)
                ?? throw new InvalidOperationException("Dokument źródłowy nie zawiera pozycji.");

            // Any source position id requested more than once is rejected, and every duplicate id
            // is listed in the message.
            List<int> duplicates = requestedPositions
                .GroupBy(x => x.SourcePositionId)
                .Where(x => x.Count() > 1)
                .Select(x => x.Key)
                .ToList();
            if (duplicates.Count > 0)
            {
                throw new InvalidOperationException($"Pozycja została przekazana wielokrotnie: {string.Join(", ", duplicates)}.");
            }

            var result = new List<CorrectedPosition>();
            foreach (var requestedPosition in requestedPositions)
            {
                if (!sourcePositions.TryGetValue(requestedPosition.SourcePositionId, out XmlSalePosition sourcePosition))
                {
                    throw new InvalidOperationException($"Pozycja {requestedPosition.SourcePositionId} nie istnieje w dokumencie źródłowym.");
                }

                decimal sourceQuantity = sourcePosition.UserQuantity;
                // A zero source quantity would make the ratio a division by zero, and a negative
                // one would flip the signs, so both are rejected.
                if (sourceQuantity <= 0)
                {
                    throw new InvalidOperationException($"Pozycja {requestedPosition.SourcePositionId} ma nieprawidłową ilość źródłową.");
                }

                // The return quantity must be in the range (0, sourceQuantity]; returning the full
                // quantity gives ratio 1 and reproduces the source values after rounding.
                if (requestedPosition.ReturnQuantity <= 0 || requestedPosition.ReturnQuantity > sourceQuantity)
                {
                    throw new InvalidOperationException($"Nieprawidłowa ilość zwrotu dla pozycji {requestedPosition.SourcePositionId}.");
                }

                // Decimal division keeps the ratio exact enough that full returns round back to
                // the source values.
                decimal ratio = requestedPosition.ReturnQuantity / sourceQuantity;
                decimal recordQuantity = Calculator.RoundQuantity(sourcePosition.RecordQuantity * ratio);
                decimal valueNet = Calculator.RoundValue(sourcePosition.ValueNet * ratio);
                decimal valueVat = Calculator.RoundValue(sourcePosition.ValueVat * ratio);
                decimal valueGross = Calculator.RoundValue(sourcePosition.ValueGross * ratio);

                // Both the scaled values and the original source quantities and values are
                // carried, so the correction records before and after amounts.
                result.Add(new CorrectedPosition(
                    requestedPosition.Guid == Guid.Empty ? Guid.NewGuid() : requestedPosition.Guid,
                    sourcePosition.Id,
                    sourcePosition.OrdinalNumber ?? sourcePosition.NodeId,
                    sourcePosition.ProductId,
                    sourcePosition.Description,
                    requestedPosition.ReturnQuantity,
                    recordQuantity,
                    sourcePosition.UserUnit,
                    sourcePosition.RecordUnit,
                    sourcePosition.VatRateId,
                    sourcePosition.PriceNet,
                    sourcePosition.PriceGross,
                    sourcePosition.OriginalBasePrice,
                    sourcePosition.PriceListPriceNet,
                    sourcePosition.PriceListPriceGross,
                    valueNet,
                    valueVat,
                    valueGross,
                    sourcePosition.UserQuantity,
                    sourcePosition.RecordQuantity,
                    sourcePosition.ValueNet,
                    sourcePosition.ValueVat,
                    sourcePosition.ValueGross,
                    sourcePosition.JPK_V7,
                    sourcePosition.CN,
                    sourcePosition.PKWiU));
            }

            // Output is ordered by No, not by the order of the request.
            return result.OrderBy(x => x.No).ToList();
        }

        /// <summary>
        /// A value starting with "P:" (case-insensitive) becomes (whole value, text after the
        /// prefix). For example, "P:123" gives ("P:123", "123"), and any other non-blank value
        /// gives (value, "").
        /// </summary>
        private static (string Nip, string Pesel) SplitNipAndPesel(string? nipOrPesel)
        {
            if (string.IsNullOrWhiteSpace(nipOrPesel))
            {
                return (string.Empty, string.Empty);
            }

            if (nipOrPesel.StartsWith("P:", StringComparison.OrdinalIgnoreCase))
            {
                return (nipOrPesel, nipOrPesel[2..]);
            }

            return (nipOrPesel, string.Empty);
        }

        /// <summary>
        /// Separates a missing document from one not yet issued so Handle can report them with
        /// different error codes.
        /// </summary>
        private static void VerifySaleDocument(XmlSaleDocument? existingSaleDocument, int saleDocumentId)
        {
            if (existingSaleDocument == null)
            {
                throw new SaleDocumentNotFoundException(saleDocumentId);
            }

            if (!existingSaleDocument.IsIssued)
            {
                throw new SaleDocumentNotIssuedException(saleDocumentId);
            }
        }
        /// <summary>
        /// Builds a Subject from the stored contractor record; when no contractor is found it
        /// throws a plain Exception, which Handle reports as INTERAL_ERROR.
        /// </summary>
        private async Task<Subject> RetrieveBuyer(int contractorId)
        {
            var contractor = await this.saleDocumentRepository.RetrieveContractorAsync(contractorId);

            return contractor != null
                 ? new Subject(
                     contractor.Id,
                     contractor.Code,
                     contractor.Name,
                     contractor.Nip,
                     contractor.PostCode,
                     contractor.City,
                     contractor.Street,
                     contractor.HouseNo,
                     contractor.ApartmentNo,
                     contractor.Country)
                 : throw new Exception();
        }
    }
}
