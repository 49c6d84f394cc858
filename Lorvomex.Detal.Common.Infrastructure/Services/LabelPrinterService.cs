/*
 * Prints product labels. It loads a ZPL label template once, then for each product fetches its
 * data through MediatR and fills a ProductLabelToPrint record. The record is substituted into the
 * template, and the resulting code is sent to the configured printer as many times as requested.
 * Products are handled in list order, each fully printed before the next is fetched. Any failure
 * is logged and rethrown, so labels already sent stay printed.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

public class LabelPrinterService : LabelPrinterService.ILabelPrinterService
{
    /// <summary>
    /// Nested contract that this class implements, through which callers request labels for a set
    /// of products.
    /// </summary>
    public interface ILabelPrinterService
    {
        Task PrintProductLabels(int labelId, List<int> productIds, int quantity);
    }

    /// <summary>
    /// Values substituted into the ZPL template for one product; Barcode is the first non-empty
    /// barcode of the evidential unit.
    /// </summary>
    public record ProductLabelToPrint(
        int Id,
        string Code,
        string Name,
        string UnitOfMeasurement,
        string Barcode,
        decimal CurrentGrossPrice,
        decimal CheapestMonthPrice,
        decimal? PricePerKg,
        decimal? PricePerLiter
    );

    public record ObjectPrinterModel(
        int Id,
        string Name,
        int Dpi,
        string Url
    );

    private readonly IMediator mediator;
    private readonly IZplPrintService zplPrintService;
    private readonly IZplPrepareService zplPrepareService;
    private readonly ILabelPrinterConfigurationService configurationService;
    private readonly ILogger<LabelPrinterService> logger;
    private readonly ICurrentCompanyService currentCompanyService;

    public LabelPrinterService(
        IMediator mediator,
        IZplPrintService zplPrintService,
        IZplPrepareService zplPrepareService,
        ILabelPrinterConfigurationService configurationService,
        ILogger<LabelPrinterService> logger,
        ICurrentCompanyService currentCompanyService)
    {
        this.mediator = mediator;
        this.zplPrintService = zplPrintService;
        this.zplPrepareService = zplPrepareService;
        this.configurationService = configurationService;
        this.logger = logger;
        this.currentCompanyService = currentCompanyService;
    }

    public async Task PrintProductLabels(int labelId, List<int> productIds, int quantity)
    {

        try { 
            var labelQuery = await mediator.Send(new RetrieveLabelQuery(labelId));

            // The configuration task is not awaited here; its Result is read at each print call,
            // blocking until it completes.
            var configuration = configurationService.GetConfigurationAsync();

            foreach (var productId in productIds)
            {
                var products = await mediator.Send(new RetrieveProductByIdQuery(productId));

                var unit = products.Data.Units.FirstOrDefault(x=>x.Id == UnitOfMeasurement.EVIDENTIAL);

                var parameter = new ProductLabelToPrint(
                    products.Data.Id,
                    products.Data.Code,
                    products.Data.Name,
                    unit.Value,
                    unit?.Barcodes?.FirstOrDefault(x => !string.IsNullOrEmpty(x)),
                    products.Data.Prices.FirstOrDefault(x => x.Type == currentCompanyService.SalePriceType).Value,
                    products.Data.MinPriceLastThirtyDays.Value,
                    products.Data.PricePerKg,
                    products.Data.PricePerLiter
                );


                var step3 = zplPrepareService.ZplCodeReplace(labelQuery.Data.CodeZPL, parameter);


                // Each product is printed quantity times, e.g. two products with quantity 3 make
                // six print calls, and zero or less prints nothing.
                for (int n = 0; n < quantity; n++)
                {
                    await zplPrintService.PrintAsync($"http://{configuration.Result.PrinterIP}", step3);
                }
            }
        }
        catch (Exception ex)
        {
            // Using throw; keeps the original stack trace for callers after logging.
            logger.LogError(ex, "Błąd podczas drukowania etykiet produktu");
            throw;
        }
    }

}
