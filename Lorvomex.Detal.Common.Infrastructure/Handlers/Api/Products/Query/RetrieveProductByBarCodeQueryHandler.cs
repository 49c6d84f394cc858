/*
 * Looks up products by barcode without the shared response helper. It sends the GET itself,
 * deserializes the body when the status indicates success, and on failure passes on the raw body
 * and status code. Exceptions thrown inside the try block are logged and turned into a bare
 * failure Result instead of reaching the caller.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Text.Json;

namespace Lorvomex.Detal.Common.Infrastructure.Handlers.Api.Products.Query;

public class RetrieveProductByBarCodeQueryHandler : IRequestHandler<RetrieveProductsByBarcodeQuery,
    IResult<RetrieveProductsQueryResponse>>
{
    private readonly IHttpClientFactory httpClientFactory;
    private readonly ILogger<RetrieveProductByBarCodeQueryHandler> logger;

    public RetrieveProductByBarCodeQueryHandler(IHttpClientFactory httpClientFactory,
        ILogger<RetrieveProductByBarCodeQueryHandler> logger)
    {
        this.httpClientFactory = httpClientFactory;
        this.logger = logger;
    }

    public async Task<IResult<RetrieveProductsQueryResponse>> Handle(RetrieveProductsByBarcodeQuery request,
        CancellationToken cancellationToken)
    {
        try
        {
            using var httpClient = httpClientFactory.CreateClient("LorvomexDetal");

            var response = await httpClient.GetAsync($"/api/Products/bybarcode/{request.Barcode}");

            // Web defaults read camelCase JSON with case-insensitive property names, so a JSON
            // field named name fills a property named Name.
            if (response.IsSuccessStatusCode)
                return await Result<RetrieveProductsQueryResponse>.SuccessAsync(await JsonSerializer.DeserializeAsync<RetrieveProductsQueryResponse>
                    (await response.Content.ReadAsStreamAsync(), new JsonSerializerOptions(JsonSerializerDefaults.Web)));

            // A 404 reply yields a failure whose message is the raw response body and whose code
            // is 404.
            return await Result<RetrieveProductsQueryResponse>.FailAsync(await response.Content.ReadAsStringAsync(), (int) response.StatusCode);
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Wystąpił błąd podczas pobierania towaru z serwera");
        }

        // This line is reached only after a caught exception, because both paths inside the try
        // block return; the parameterless failure is returned.
        return await Result<RetrieveProductsQueryResponse>.FailAsync();
    }
}
