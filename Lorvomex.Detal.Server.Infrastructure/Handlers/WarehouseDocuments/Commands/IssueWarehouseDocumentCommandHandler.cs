/*
 * Issues a standalone warehouse document that is not tied to a sale document. The handler first
 * requires a known user and workstation and a setting that permits standalone issuing. It then
 * builds the document characteristics and loads the buyer and each product from the sales
 * repository. Each position's quantity is converted to the product's record unit, and the document
 * is stored inside a serializable scope. Known failures become failed results with error codes;
 * other exceptions propagate to the caller.
 */
using MediatR;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Sales.Ports;
using Lorvomex.Detal.Server.Domain.Sales.Repository;
using Lorvomex.Detal.Server.Domain.Warehouse.Business.Values;
using Lorvomex.Detal.Server.Domain.Warehouse.Exceptions;
using Lorvomex.Detal.Server.Domain.Warehouse.Ports;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Abstractions;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Text.RegularExpressions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.WarehouseDocuments.Commands;

public class IssueWarehouseDocumentCommandHandler : IRequestHandler<IssueWarehouseDocumentCommand, IResult<IssueWarehouseDocumentCommandResponse>>
{
    private readonly ICurrentAppUserService currentUserService;
    private readonly ICurrentWorkstationService currentWorkstationService;
    private readonly ICommonCache commonCache;
    private readonly IWarehouseDocumentCharacteristicsFactory characteristicsFactory;
    private readonly ISaleDocumentRepository saleDocumentRepository;
    private readonly IWarehouseDocumentStorage storage;
    private readonly IDapperRepository dapperRepository;

    public IssueWarehouseDocumentCommandHandler
    (
        ICurrentAppUserService currentUserService,
        ICurrentWorkstationService currentWorkstationService,
        ICommonCache commonCache,
        IWarehouseDocumentCharacteristicsFactory characteristicsFactory,
        ISaleDocumentRepository saleDocumentRepository,
        IWarehouseDocumentStorage storage,
        IDapperRepository dapperRepository
    )
    {
        this.currentUserService = currentUserService;
        this.currentWorkstationService = currentWorkstationService;
        this.commonCache = commonCache;
        this.characteristicsFactory = characteristicsFactory;
        this.saleDocumentRepository = saleDocumentRepository;
        this.storage = storage;
        this.dapperRepository = dapperRepository;
    }

    public async Task<IResult<IssueWarehouseDocumentCommandResponse>> Handle(IssueWarehouseDocumentCommand request, CancellationToken cancellationToken)
    {
        var user = currentUserService.User();
        // Both the user and the workstation must resolve; a missing either one ends the handler
        // with UNAUTHORIZED.
        if (user is null || currentWorkstationService.Workstation() is null)
            return Result<IssueWarehouseDocumentCommandResponse>.Fail("Nie rozpoznano użytkownika lub stacji roboczej.", ErrorCode.UNAUTHORIZED);

        var isIssuingWithoutSale = (await commonCache.GetSettings())
            .Get(Setting.ALLOW_ISSUING_WAREHOUSE_DOCUMENT_WITHOUT_SALE_DOCUMENT);

        // A missing setting, a null ValueBool or false all count as disabled; only an explicit
        // true lets issuing proceed.
        if (isIssuingWithoutSale is null || isIssuingWithoutSale.ValueBool != true)
        {
            return Result<IssueWarehouseDocumentCommandResponse>.Fail("Samodzielne wystawianie WZ jest wyłączone.", ErrorCode.WAREHOUSE_DOCUMENT_DISABLED);
        }

        try
        {
            // A SaleCharacteristicException thrown here is caught below and reported as an invalid
            // workstation configuration.
            var characteristics = await characteristicsFactory.CreateForStandaloneWarehouseDocument();

            // A buyer that is not found is raised as InvalidOperationException, so it reaches the
            // caller as a failure with WAREHOUSE_DOCUMENT_CONFIGURATION_INVALID.
            var buyer = await saleDocumentRepository.RetrieveContractorAsync(request.Buyer.Id);
            if (buyer is null)
                throw new InvalidOperationException("Nie znaleziono kontrahenta w Handel.");

            var positions = new List<OriginDocumentPosition>();
            // Positions are processed and added in ascending No order, whatever order the request
            // listed them in.
            foreach (var position in request.Positions.OrderBy(x => x.No))
            {
                var product = await saleDocumentRepository.RetrieveProductAsync(position.ProductId, LorvomexEnums.SalePriceType.DefaultForReceipt)
                    ?? throw new InvalidOperationException($"Nie znaleziono towaru {position.ProductId} w Handel.");

                // The quantity the user entered in their chosen unit is converted to the product's
                // record unit, using the record unit and the two additional units with their
                // ratios.
                var recordQuantity = Calculator.RecordQuantity(position.UserQuantity, position.UserUnit, AdditionalUnit.Record(product.RecordUnit), new AdditionalUnit(product.Additional1Unit, product.RatioOfAdditional1Unit), new AdditionalUnit(product.Additional2Unit, product.RatioOfAdditional2Unit));
                // Each run of tabs, newlines, carriage returns, NULs or '|' characters in the name
                // becomes one space, so "Box\r\nLarge" is stored as "Box Large".
                positions.Add(new(position.Guid, position.No, position.ProductId, Regex.Replace(product.Name, @"[\t|\n|\r|\0]+", " "), recordQuantity, product.RecordUnit, true) { ProductCode = product.Code });
            }

            // The document takes the request Guid, the current user's id, the issue date and a
            // copy of the buyer's name and address data.
            var originDocument = new OriginDocument(characteristics, request.Guid, user.Id, request.IssueDateUtc, positions, new WarehouseContractor(buyer.Id, buyer.Name, buyer.Nip, buyer.PostCode, buyer.City, buyer.Street, buyer.HouseNo, buyer.ApartmentNo, buyer.Country));
            // Only the storage call runs inside the serializable scope; all lookups above run
            // before it is opened.
            using (var uow = await dapperRepository.BeginScope(IsolationLevel.Serializable))
            {
                var filled = await storage.IssueStandalone(originDocument);

                // Commit is reached only when IssueStandalone returns, so an exception leaves the
                // scope uncommitted when it is disposed.
                uow.Commit();

                // The caller receives the id and document code from the number assigned by
                // storage.
                return Result<IssueWarehouseDocumentCommandResponse>.Success(new(filled.Number.Id, filled.Number.DocumentCode));
            }
        }
        catch (Domain.Sales.Exceptions.SaleCharacteristicException)
        {
            // Characteristic errors keep their own message out of the result and use a fixed
            // configuration message instead.
            return Result<IssueWarehouseDocumentCommandResponse>.Fail("Błędna konfiguracja dokumentów WZ w ustawieniach stacji roboczej", ErrorCode.WAREHOUSE_DOCUMENT_CONFIGURATION_INVALID);
        }
        catch (CannotCreateWarehouseDocumentException invalidDocumentException)
        {
            // Storage refusals pass through their own message and error code unchanged.
            return Result<IssueWarehouseDocumentCommandResponse>.Fail(invalidDocumentException.Message, invalidDocumentException.ErrorCode);
        }
        catch (InvalidOperationException ex)
        {
            // Missing buyers, missing products and any other InvalidOperationException share the
            // configuration-invalid code, but each keeps its own message.
            return Result<IssueWarehouseDocumentCommandResponse>.Fail(ex.Message, ErrorCode.WAREHOUSE_DOCUMENT_CONFIGURATION_INVALID);
        }
    }
}
