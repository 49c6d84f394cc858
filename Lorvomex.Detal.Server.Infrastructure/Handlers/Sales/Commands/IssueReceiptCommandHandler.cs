/*
 * Records a fiscal receipt sent by a register. It first checks that a user and a workstation can
 * be resolved, then builds a domain receipt from the request: the buyer is looked up by id,
 * positions go through a factory, and payment settings are resolved from the cached workstation
 * settings. Inside one repository scope it stores the receipt, optionally writes the client card
 * number, issues the payments and generates the warehouse document. The scope is committed only if
 * a follow-up query through the mediator finds the stored sale. Three exception types become
 * failure results, and any other exception propagates to the caller.
 */
using AutoMapper;

using MediatR;

using Microsoft.Extensions.Logging;

using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Payments.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Business;
using Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Infrastructure.Adapters;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Shared.Exceptions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Commands;

/// <summary>
/// Every dependency comes in through the constructor and is held in a readonly field, so an
/// instance carries no per-request state.
/// </summary>
public class IssueReceiptCommandHandler : IRequestHandler<IssueReceiptCommand, IResult<IssueReceiptCommandResponse>>
{
    private readonly ILogger<IssueReceiptCommandHandler> _logger;
    private readonly IMapper _mapper;
    private readonly IMediator _mediator;
    private readonly IDapperRepository _dapperRepository;
    private readonly ICurrentAppUserService _currentPrincipalService;
    private readonly ICurrentWorkstationService _currentWorkstationService;
    private readonly ISalePositionFactory _salePositionFactory;
    private readonly IReceiptStorage _receiptStorage;
    private readonly IWarehouseDocumentStorage _warehouseDocumentStorage;
    private readonly IPaymentStorage _paymentStorage;
    private readonly IPaymentFactory _paymentFactory;
    private readonly ISaleDocumentRepository _saleDocumentRepository;
    private readonly IWorkstationCache _workstationCache;

    public IssueReceiptCommandHandler(
        ILogger<IssueReceiptCommandHandler> logger,
        IMapper mapper,
        IMediator mediator,
        IDapperRepository dapperRepository,
        ICurrentAppUserService currentPrincipalService,
        ICurrentWorkstationService currentWorkstationService,
        ISalePositionFactory salePositionFactory,
        IReceiptStorage receiptStorage,
        IWarehouseDocumentStorage warehouseDocumentStorage,
        IPaymentStorage paymentStorage,
        IPaymentFactory paymentFactory,
        ISaleDocumentRepository saleDocumentRepository,
        IWorkstationCache workstationCache)
    {
        _logger = logger;
        _mapper = mapper;
        _mediator = mediator;
        _dapperRepository = dapperRepository;
        _currentPrincipalService = currentPrincipalService;
        _currentWorkstationService = currentWorkstationService;
        _salePositionFactory = salePositionFactory;
        _receiptStorage = receiptStorage;
        _warehouseDocumentStorage = warehouseDocumentStorage;
        _paymentStorage = paymentStorage;
        _paymentFactory = paymentFactory;
        _saleDocumentRepository = saleDocumentRepository;
        _workstationCache = workstationCache;
    }

    /// <summary>
    /// Missing user or workstation yields a failed result instead of an exception, and both cases
    /// use the UNAUTHORIZED code.
    /// </summary>
    public async Task<IResult<IssueReceiptCommandResponse>> Handle(IssueReceiptCommand request, CancellationToken cancellationToken)
    {
        var user = _currentPrincipalService.User();
        if (user == null)
        {
            return Result<IssueReceiptCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        var workstation = _currentWorkstationService.Workstation();
        if (workstation == null)
        {
            return Result<IssueReceiptCommandResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        _logger.LogInformation("Rozpoczęto przetwarzanie paragonu {FiscalNumber} z kasy {FiscalPrinterNumber}",
            request.FiscalNumber, request.FiscalPrinterNumber);

        var guid = request.Guid;
        var userId = user.Id;
        var salesId = request.FiscalNumber;
        var fiscalPrinterNumber = request.FiscalPrinterNumber;
        var issueDateUtc = request.IssueDateUtc;
        // The contractor is looked up only when the buyer id has a value, while the tax numbers
        // are copied from the request either way. This call sits before the try block, so the
        // exception RetrieveBuyer throws for an unknown contractor leaves Handle uncaught.
        var buyer = request.Buyer.Id == null ? null : await RetrieveBuyer(request.Buyer.Id.Value);
        var nip = request.Buyer.Nip;
        var pesel = request.Buyer.Pesel;
        var valueNet = request.ValueNet;
        var valueVat = request.ValueVat;
        var valueGross = request.ValueGross;
        var priceType = request.PriceType;
        // Each position is mapped to PositionData and awaited through the factory one after
        // another. The list is sorted by No only after all are created, so request order does not
        // matter: numbers 3, 1, 2 end up as 1, 2, 3.
        var positions = await request.Positions.ToAsyncEnumerable()
            .SelectAwait(async position => await _salePositionFactory.CreateForSaleDocument(
                _mapper.Map<PositionData>(position))
            )
            .OrderBy(x => x.No)
            .ToListAsync(cancellationToken);

        // The workstation id selects the settings that the resolver combines with the request's
        // payment type, value and additional method id. When Payments is null, the resolver
        // receives null.
        var workstationSettings = await _workstationCache.GetSettings(workstation.Id);

        var receipt = new Domain.Sales.Business.Receipt(
            guid, userId, salesId,
            fiscalPrinterNumber, issueDateUtc,
            buyer, nip, pesel,
            valueNet, valueVat, valueGross,
            priceType, positions,
            SalePaymentSettingsResolver.Resolve(
                workstationSettings,
                request.Payments?.Select(x => (x.PaymentType, x.PaymentValue, x.AdditionalPaymentMethodId))
            )
        );

        try
        {
            IssuedReceipt issuedReceipt;
            // Everything up to Commit or Rollback runs in this scope.
            using (var work = await _dapperRepository.BeginScope())
            {
                _logger.LogInformation("Rozpoczęto zapisywanie paragonu {Guid}", receipt.Guid);
                // Must come first, because the returned Number.Id and DocumentCode identify the
                // stored document for the card update, the payments, the warehouse document and
                // the final lookup.
                issuedReceipt = await _receiptStorage.IssueReceipt(receipt);

                // A null or empty card number skips the own-field update. Any other value is
                // written against the stored document id.
                if (string.IsNullOrEmpty(request.ClientCardNumber))
                {
                    _logger.LogInformation("Nie dodano karty klienta do sprzedaży, pomijam aktualizację pola własnego dla paragonu {guid}", receipt.Guid);
                }
                else
                {
                    _logger.LogInformation("Rozpoczęto aktualizację pól własnych paragonu {guid}", receipt.Guid);
                    await _saleDocumentRepository.UpdateSaleDocumentCardNumberOwnField(issuedReceipt.Number.Id, request.ClientCardNumber);
                }

                _logger.LogInformation("Rozpoczęto wystawianie płatności do paragonu {Guid}", receipt.Guid);
                // All payment objects are created before IssuePayments runs. Each carries the
                // current user, the stored document id and code, receipt.IssueDate rather than the
                // request field, the workstation id and the optional gift card release id, and the
                // batch is keyed by the receipt Guid.
                await _paymentStorage.IssuePayments(receipt.Guid,
                    await request.Payments.ToAsyncEnumerable().
                    SelectAwait(async x => 
                        await _paymentFactory.CreateForSaleDocument(
                            user.Id,
                            x.PaymentType,
                            x.PaymentValue,
                            issuedReceipt.Number.Id,
                            issuedReceipt.Number.DocumentCode,
                            receipt.IssueDate,
                            workstation.Id,
                            x.AdditionalPaymentMethodId,
                            x.GiftCardReleaseId)
                    ).ToListAsync(cancellationToken)
                );

                _logger.LogInformation("Rozpoczęto wystawianie WZ do paragonu {Guid}", receipt.Guid);
                // The warehouse document is built from the stored sale document id and the
                // receipt's user id, after payments exist.
                await _warehouseDocumentStorage.GenerateWzForSaleDocument(issuedReceipt.Number.Id, receipt.UserId);

                // The sale is read back by id through the mediator before committing. On success
                // the response pairs the issued Guid with the document id; otherwise the scope is
                // rolled back and RECEIPT_OBJECT_NOT_FOUND is returned.
                if ((await _mediator.Send(new RetrieveSaleByIdQuery(issuedReceipt.Number.Id), cancellationToken)).IsSuccess)
                {
                    work.Commit();
                    return Result<IssueReceiptCommandResponse>.Success(
                        new IssueReceiptCommandResponse(issuedReceipt.Guid, issuedReceipt.Number.Id)
                    );
                }
                else
                {
                    work.Rollback();
                    return Result<IssueReceiptCommandResponse>.Fail("Could not find created receipt", ErrorCode.RECEIPT_OBJECT_NOT_FOUND);
                }
            }
        }
        catch (WorkStationNotRecognizableException e)
        {
            // These handlers sit outside the using block, so the scope has already been disposed,
            // without a Commit call, when any of these failures is built.
            return Result<IssueReceiptCommandResponse>.Fail(e.Message, ErrorCode.UNAUTHORIZED);
        }
        catch (SaleCharacteristicException e)
        {
            // This exception is mapped to a fixed numeric code, not to a named ErrorCode member.
            return Result<IssueReceiptCommandResponse>.Fail(e.Message, 30400);
        }
        catch (CannotCreateSaleDocumentException e)
        {
            // The code carried by the exception itself is passed through unchanged.
            return Result<IssueReceiptCommandResponse>.Fail(e.Message, e.ErrorCode);
        }
    }

    /// <summary>
    /// Loads the contractor and copies its id, code, name, tax number and address fields into a
    /// Subject in constructor order. When no contractor is found, it throws a base Exception that
    /// has no message.
    /// </summary>
    private async Task<Subject> RetrieveBuyer(int contractorId)
    {
        var contractor = await _saleDocumentRepository.RetrieveContractorAsync(contractorId);

        if (contractor != null)
        {
            return new Subject(
                contractor.Id,
                contractor.Code,
                contractor.Name,
                contractor.Nip,
                contractor.PostCode,
                contractor.City,
                contractor.Street,
                contractor.HouseNo,
                contractor.ApartmentNo,
                contractor.Country
            );
        }
        else
        {
            throw new Exception();
        }
    }
}
