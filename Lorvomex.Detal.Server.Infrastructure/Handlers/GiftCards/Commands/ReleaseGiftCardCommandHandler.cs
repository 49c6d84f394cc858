/*
 * Releases a gift card: it checks the caller and workstation, refuses a card number that already
 * has a release record, builds a one-line warehouse issue document for the card's product and
 * charges the request's payments. Handle runs these guard checks first and returns failure results
 * from them, and only then opens a unit of work with BeginScope. Inside that scope it verifies
 * stock, inserts the release record, buffers the document, issues each payment, issues the
 * document and finally calls Commit. One Guid made at the start goes into the origin document and
 * every log entry of the release.
 */
#region

using Lorvomex.Detal.Server.Application.Features.GiftCards.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Common.Entities;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Data;
using Lorvomex.Detal.Server.Domain.Warehouse.Exceptions;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Domain.Warehouse.Repository;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Application.Features;

#endregion

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.GiftCards.Commands;

public class ReleaseGiftCardCommandHandler : IRequestHandler<ReleaseGiftCardCommand, IResult>
{
    private readonly ILogger<ReleaseGiftCardCommandHandler> _logger;
    private readonly ICurrentAppUserService _currentPrincipalService;
    private readonly ICurrentWorkstationService _currentWorkstationService;
    private readonly IWarehouseDocumentStorage _warehouseDocumentStorage;
    private readonly IWarehouseDocumentCharacteristicsFactory _warehouseDocumentCharacteristicsFactory;
    private readonly IWarehouseDocumentRepository _warehouseDocumentRepository;
    private readonly DapperRepository _dapperRepository;
    private readonly IPaymentStorage _paymentStorage;
    private readonly IWorkstationCache _workstationCache;

    public ReleaseGiftCardCommandHandler(
        ILogger<ReleaseGiftCardCommandHandler> logger,
        ICurrentAppUserService currentPrincipalService,
        ICurrentWorkstationService currentWorkstationService,
        IWarehouseDocumentStorage warehouseDocumentStorage,
        IWarehouseDocumentCharacteristicsFactory warehouseDocumentCharacteristicsFactory,
        IWarehouseDocumentRepository warehouseDocumentRepository,
        DapperRepository dapperRepository,
        IPaymentStorage paymentStorage,
        IWorkstationCache workstationCache)
    {
        _logger = logger;
        _currentPrincipalService = currentPrincipalService;
        _currentWorkstationService = currentWorkstationService;
        _warehouseDocumentStorage = warehouseDocumentStorage;
        _warehouseDocumentCharacteristicsFactory = warehouseDocumentCharacteristicsFactory;
        _warehouseDocumentRepository = warehouseDocumentRepository;
        _dapperRepository = dapperRepository;
        _paymentStorage = paymentStorage;
        _workstationCache = workstationCache;
    }

    public async Task<IResult> Handle(ReleaseGiftCardCommand request, CancellationToken cancellationToken)
    {
        // This Guid is made once per call and passed to CreateOriginDocument, and each log line
        // repeats it, so all entries for one release can be matched.
        var guid = Guid.NewGuid();
        var currentUser = _currentPrincipalService.User();
        if (currentUser is null)
        {
            return Result.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var currentWorkstation = _currentWorkstationService.Workstation();
        if (currentWorkstation is null)
        {
            return Result.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        // The card is looked up by id alone, and a missing card stops the call before the unit of
        // work is opened.
        var giftCard = await _dapperRepository.RetrieveAsync<GiftCard>(request.GiftCardId);
        if (giftCard is null)
        {
            return Result.Fail($"Unable to find gift card with id {request.GiftCardId}", ErrorCode.NOT_FOUND);
        }

        // The lookup uses the card number, not the card id, and the record that
        // InsertGiftCardRelease writes carries this same CardNumber, so a later request with that
        // number finds it and fails here.
        var release = await _dapperRepository.RetrieveAsync<GiftCardRelease>(
            "pos.GiftCardReleases_RetrieveByCardNumber",
            new List<SqlParameter>().AddParameter(new SqlParameter("@CardNumber", SqlDbType.NVarChar)
                { Value = request.CardNumber }));

        if (release is not null)
        {
            return Result.Fail(
                $"Gift card with number {request.CardNumber} already released.", ErrorCode.GIFT_CARD_ALREADY_RELEASED);
        }

        WarehouseDocumentCharacteristics warehouseDocumentCharacteristics;
        ProductStockForSaleDto productStock;
        // The factory sets up the document, including the warehouse whose stock is read. Only
        // SaleCharacteristicException becomes a failure result; any other exception propagates out
        // of Handle.
        try
        {
            warehouseDocumentCharacteristics = await _warehouseDocumentCharacteristicsFactory.CreateForGiftCard();
            // Warehouse is read through the null-forgiving operator, so characteristics without a
            // warehouse throw here instead of returning a failure.
            productStock = await _warehouseDocumentRepository.RetrieveStockForSale(giftCard.ProductId,
                warehouseDocumentCharacteristics.Warehouse!.Value);

            if (productStock is null)
            {
                return Result.Fail($"Product with id {giftCard.ProductId} was not found", ErrorCode.WAREHOUSE_DOCUMENT_PRODUCT_NOT_FOUND);
            }
        }
        catch (SaleCharacteristicException e)
        {
            return Result.Fail(e.Message, 30400);
        }

        var originDocument = CreateOriginDocument(
            productStock,
            warehouseDocumentCharacteristics,
            giftCard.ProductId,
            currentUser.Id,
            request.CardNumber,
            guid);

        _logger.LogInformation("Rozpoczęto dodawanie WZ do bufora o guidzie {Guid} dla kart podarunkowych", guid);
        // Every write below runs inside this scope, and Commit is the last step, so any exception
        // or early return before it leaves Handle without committing.
        using var unitOfWork = await _dapperRepository.BeginScope();
        try
        {
            // Stock is checked before the release record is inserted. A
            // CannotCreateWarehouseDocumentException is returned as a failure with its own error
            // code, and Commit is never called.
            await _warehouseDocumentStorage.VerifyStockForSale(originDocument);
        }
        catch (CannotCreateWarehouseDocumentException e)
        {
            return Result.Fail(e.Message, e.ErrorCode);
        }

        await InsertGiftCardRelease(request, giftCard, currentUser.Id);
        // The filled document returned here supplies the Number.Id that IssueWz later passes to
        // IssueAsync.
        var filledOriginDocument = await _warehouseDocumentStorage.GenerateWzToBuffer(originDocument);

        // A failing payment throws out of Handle, so neither the document issue nor Commit is
        // reached, and this method does not undo payments issued earlier in the list.
        await IssuePayments(request, currentUser.Id, currentWorkstation.Id);
        // The workstation is read again here. An unrecognized workstation or missing settings
        // throws instead of returning a failure, still before Commit.
        var workstationSettings =
            await _workstationCache.GetSettings(_currentWorkstationService.Workstation()
                                                    ?.Id ??
                                                throw new WorkStationNotRecognizableException());
        if (workstationSettings is null)
        {
            throw new WorkStationSettingsNotFoundException();
        }

        // IssueWz logs its own errors and swallows them, so the flow reaches Commit and reports
        // success even when issuing the document failed.
        await IssueWz(guid, filledOriginDocument);

        _logger.LogInformation(
            "Poprawnie wystawiono WZ o guidzie {Guid}, dla kart podarunkowych",
            guid);

        unitOfWork.Commit();

        return Result.Success();
    }

    /// <summary>
    /// The release row copies the product and value from the GiftCard record and stamps the local
    /// time from DateTime.Now.
    /// </summary>
    private async Task InsertGiftCardRelease(ReleaseGiftCardCommand request, GiftCard giftCard, int userId)
    {
        _logger.LogInformation("Rozpoczęto wydawanie karty podarunkowej {CardNumber}", request.CardNumber);
        await _dapperRepository.InsertOrUpdateAsync(new GiftCardRelease
        {
            GiftCardId = request.GiftCardId,
            ProductId = giftCard.ProductId,
            CardNumber = request.CardNumber,
            Value = giftCard.Value,
            ReleasedBy = userId,
            ReleasedAt = DateTime.Now
        });
    }

    /// <summary>
    /// Issues the buffered document by its Number.Id. Any exception is logged with that id and not
    /// rethrown, so the caller cannot tell success from failure.
    /// </summary>
    private async Task IssueWz(Guid guid, FilledOriginDocument filledOriginDocument)
    {
        try
        {
            _logger.LogInformation(
                "Rozpoczęto wystawianie WZ o guidzie {Guid} dla kart podarunkowych i id {id}",
                guid, filledOriginDocument.Number.Id);
            await _warehouseDocumentRepository.IssueAsync(filledOriginDocument.Number.Id);
            _logger.LogInformation("Poprawnie wystawiono wydanie o idmg {idmg}", filledOriginDocument.Number.Id);
        }
        catch (Exception e)
        {
            _logger.LogError(e,
                $"Wystąpił błąd podczas wystawiania wydania o idmg {filledOriginDocument.Number.Id}");
        }
    }

    /// <summary>
    /// One deposit is issued per payment, in request order, and each is described with the card
    /// number.
    /// </summary>
    private async Task IssuePayments(ReleaseGiftCardCommand request, int userId, int workstationId)
    {
        foreach (var payment in request.Payments)
        {
            try
            {
                var paymentStatus = await _paymentStorage.IssueDeposit(userId, workstationId,
                    payment.AdditionalPaymentMethodId, payment.PaymentValue,
                    $"Opłata za wydanie karty podarunkowej {request.CardNumber}.",
                    payment.PaymentType);

                // Any status other than Ok becomes an InvalidOperationException, which the catch
                // below logs again with the exception attached and rethrows. For three payments
                // where the second fails, the first is already issued and the third is never
                // attempted.
                if (paymentStatus is not AppEnums.PaymentStatus.Ok)
                {
                    _logger.LogError(
                        $"Wystąpił błąd podczas wystawiania wydania płatności dla wydania karty podarunkowej {request.CardNumber} o wartości {payment.PaymentValue} i typie {payment.PaymentType}.");
                    throw new InvalidOperationException(
                        $"Wystąpił błąd podczas wystawiania wydania płatności dla wydania karty podarunkowej {request.CardNumber} o wartości {payment.PaymentValue} i typie {payment.PaymentType}.");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e,
                    $"Wystąpił błąd podczas wystawiania wydania płatności dla wydania karty podarunkowej {request.CardNumber} o wartości {payment.PaymentValue} i typie {payment.PaymentType}.");
                throw;
            }
        }
    }

    /// <summary>
    /// Builds a single-position origin document: the card's product in quantity 1M with the stock's
    /// unit of measure and the card number, plus the shared guid, the user and DateTime.Now. The
    /// position gets its own fresh Guid.
    /// </summary>
    private OriginDocument CreateOriginDocument(
        ProductStockForSaleDto productStock,
        WarehouseDocumentCharacteristics characteristics,
        int productId,
        int userId,
        string cardNumber,
        Guid guid)
    {
        List<OriginDocumentPosition> originDocumentPositions = new()
        {
            new OriginDocumentPosition(
                Guid.NewGuid(),
                1,
                productId,
                cardNumber,
                1M,
                productStock.UnitOfMeasure,
                true
            )
        };

        return new OriginDocument(
            characteristics,
            guid,
            userId,
            DateTime.Now,
            originDocumentPositions,
            null);
    }
}
