/*
 * Issues a sales invoice from an IssueInvoiceCommand and returns the stored invoice as read back
 * through the mediator. The current user and workstation are resolved first, then the buyer, the
 * positions and the payment settings are combined into an Invoice. Inside a serializable unit of
 * work the invoice is stored, then the optional card-number own field, the payments and the WZ
 * document are written, each keyed by the new invoice's number id. The scope is committed only
 * once the invoice can be queried back; otherwise it is rolled back.
 */
namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Sales.Commands;

using System.Data;
using AutoMapper;
using global::Lorvomex.Detal.DataAccess.Abstractions;
using global::Lorvomex.Detal.DataAccess.Repositories;
using global::Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using global::Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using global::Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using global::Lorvomex.Detal.Server.Auth.Services;
using global::Lorvomex.Detal.Server.Domain.Payments.Business;
using global::Lorvomex.Detal.Server.Domain.Payments.Ports;
using global::Lorvomex.Detal.Server.Domain.Sales.Business;
using global::Lorvomex.Detal.Server.Domain.Sales.Exceptions;
using global::Lorvomex.Detal.Server.Domain.Sales.Ports;
using global::Lorvomex.Detal.Server.Domain.Sales.Repository;
using global::Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using global::Lorvomex.Detal.Server.Infrastructure.Adapters;
using global::Lorvomex.Detal.Server.Infrastructure.Cache;
using global::Lorvomex.Detal.Server.Infrastructure.Exceptions;
using global::Lorvomex.Detal.Server.Shared.CacheEntities;
using global::Lorvomex.Detal.Server.Shared.Exceptions;
using global::Lorvomex.Detal.Server.Shared.WellKnown;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Auth.Abstractions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;

public class IssueInvoiceCommandHandler (
    ILogger<IssueInvoiceCommandHandler> logger,
    ISaleDocumentRepository saleDocumentRepository, IMapper mapper, IMediator mediator,
    IDapperRepository dapperRepository,
    ICurrentWorkstationService currentWorkstationService, ICurrentAppUserService currentPrincipalService,
    ISalePositionFactory salePositionFactory,
    IPaymentFactory paymentFactory, IInvoiceStorage invoiceStorage,
    IWarehouseDocumentStorage warehouseDocumentStorage, IPaymentStorage paymentStorage,
    IWorkstationCache workstationCache
) : IRequestHandler<IssueInvoiceCommand, IResult<IssueInvoiceCommandResponse>>
{
    /// <summary>
    /// Returns failures as IResult values for a missing user or workstation and for three caught
    /// exception types; any other exception escapes to the caller.
    /// </summary>
    public async Task<IResult<IssueInvoiceCommandResponse>> Handle(IssueInvoiceCommand request,
        CancellationToken cancellationToken)
    {
        // A missing user ends the request with UNAUTHORIZED before any lookup or write happens.
        CurrentAppUser? user = currentPrincipalService.User();
        if (user is null)
        {
            return Result<IssueInvoiceCommandResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
        }

        CurrentWorkstation? workstation = currentWorkstationService.Workstation();
        if (workstation is null)
        {
            return Result<IssueInvoiceCommandResponse>.Fail("Unable to recognize workstation", ErrorCode.UNAUTHORIZED);
        }

        logger.LogInformation("Rozpoczęto przetwarzanie faktury {Guid}", request.Guid);

        Guid guid = request.Guid;
        int userId = user.Id;
        DateTime issueDateUtc = request.IssueDateUtc;
        // The buyer is loaded before the try block, so a missing contractor's exception is not
        // caught by the handlers below.
        Subject buyer = await RetrieveBuyer(request.Buyer.Id);
        decimal valueNet = request.ValueNet;
        decimal valueVat = request.ValueVat;
        decimal valueGross = request.ValueGross;
        global::Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums.SalePriceType priceType = request.PriceType;
        // Each request position is mapped to PositionData and built by the factory one at a time,
        // then sorted by No. Positions sent as 3, 1, 2 therefore reach the invoice as 1, 2, 3.
        IReadOnlyList<Position> positions = await request.Positions.ToAsyncEnumerable()
            .SelectAwait(async position => await salePositionFactory.CreateForSaleDocument(mapper.Map<PositionData>(position))).OrderBy(x => x.No)
            .ToListAsync(cancellationToken);

        // The settings are read from the workstation cache by workstation id and combined with the
        // request's payment tuples to resolve the invoice's payment settings.
        WorkstationSettings workstationSettings = await workstationCache.GetSettings(workstation.Id);

        // When request.Payments is null, the resolver receives null rather than an empty sequence.
        Invoice invoice = new (
            guid, userId, issueDateUtc,
            buyer, valueNet, valueVat, valueGross, priceType,
            positions, SalePaymentSettingsResolver.Resolve(workstationSettings, request.Payments?.Select(x =>
                (x.PaymentType, x.PaymentValue, x.AdditionalPaymentMethodId))));

        try
        {
            // rozpocząć transakcję
            using IUnitOfWork scope =
                await dapperRepository.BeginScope(IsolationLevel.Serializable, null);

            logger.LogInformation("Rozpoczęto zapisywanie faktury {Guid}", invoice.Guid);

            // wystawić fakturę
            IssuedInvoice issuedInvoice =
                await invoiceStorage.IssueInvoice(invoice);

            // A null or empty card number skips the own-field update; any other value is written
            // against the new invoice's number id.
            if (string.IsNullOrEmpty(request.ClientCardNumber))
            {
                logger.LogInformation("Nie dodano karty klienta do sprzedaży, pomijam aktualizację pola własnego dla faktury {guid}", invoice.Guid);
            }
            else
            {
                logger.LogInformation("Rozpoczęto aktualizację pól własnych faktury {guid}", invoice.Guid);
                await saleDocumentRepository.UpdateSaleDocumentCardNumberOwnField(issuedInvoice.Number.Id, request.ClientCardNumber);
            }

            // wystawić płatności
            logger.LogInformation("Rozpoczęto wystawianie płatności do faktury {Guid}", issuedInvoice.Guid);
            // One SaleDocumentPayment is created per request payment, carrying the invoice's
            // number id, document code and issue date plus the workstation id, so payments must
            // follow the invoice.
            List<SaleDocumentPayment> payments = await request.Payments
                .ToAsyncEnumerable()
                .SelectAwait(async x =>
                    await paymentFactory.CreateForSaleDocument(user.Id, x.PaymentType, x.PaymentValue,
                        issuedInvoice.Number.Id, issuedInvoice.Number.DocumentCode, invoice.IssueDate,
                        workstation.Id, x.AdditionalPaymentMethodId, x.GiftCardReleaseId)).ToListAsync(cancellationToken);

            await paymentStorage.IssuePayments(issuedInvoice.Guid, payments);

            logger.LogInformation("Rozpoczęto wystawianie WZ do faktury {Guid}", issuedInvoice.Guid);
            // The WZ document is generated for the new invoice on behalf of the user id stored on
            // the invoice.
            await warehouseDocumentStorage.GenerateWzForSaleDocument(issuedInvoice.Number.Id, invoice.UserId);

            // pobrać dane
            IResult<RetrieveSaleByIdQueryResponse> invoiceQueryResult =
                await mediator.Send(new RetrieveSaleByIdQuery(issuedInvoice.Number.Id), cancellationToken);

            // The response is mapped from the queried sale, not from issuedInvoice, so the caller
            // sees the invoice as it was stored.
            if(invoiceQueryResult.IsSuccess)
            {
                // potwierdzić transakcję
                scope.Commit();

                return Result<IssueInvoiceCommandResponse>.Success(
                    mapper.Map<IssueInvoiceCommandResponse>(invoiceQueryResult.Data));
            }

            // A failed read-back undoes the writes and is reported as INVOICE_OBJECT_NOT_FOUND.
            scope.Rollback();

            return Result<IssueInvoiceCommandResponse>.Fail("Could not find created invoice", ErrorCode.INVOICE_OBJECT_NOT_FOUND);
        }
        catch (WorkStationNotRecognizableException ex)
        {
            // Maps a workstation error raised during the writes to the same UNAUTHORIZED code used
            // by the early checks.
            return Result<IssueInvoiceCommandResponse>.Fail(ex.Message, ErrorCode.UNAUTHORIZED);
        }
        catch (SaleCharacteristicException ex)
        {
            return Result<IssueInvoiceCommandResponse>.Fail(ex.Message, 30400);
        }
        catch (CannotCreateSaleDocumentException ex)
        {
            // Passes on the error code carried by the exception itself.
            return Result<IssueInvoiceCommandResponse>.Fail(ex.Message, ex.ErrorCode);
        }
    }

    /// <summary>
    /// Loads the contractor by id and copies its code, name, NIP and address fields into a Subject;
    /// a missing contractor throws a plain Exception.
    /// </summary>
    private async Task<Subject> RetrieveBuyer(int contractorId)
    {
        Domain.Sales.Business.Values.SaleContractor? buyer =
            await saleDocumentRepository.RetrieveContractorAsync(contractorId);

        if (buyer is null)
        {
            throw new Exception();
        }

        return new Subject(buyer.Id, buyer.Code, buyer.Name, buyer.Nip, buyer.PostCode, buyer.City, buyer.Street,
            buyer.HouseNo, buyer.ApartmentNo, buyer.Country);
    }
}
