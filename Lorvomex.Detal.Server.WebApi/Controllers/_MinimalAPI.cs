/*
 * Registers read-only GET endpoints that each send a MediatR query and turn the wrapped IResult<T>
 * reply into an HTTP response. Most routes go through MapGetWithRequest, which sends one prebuilt
 * query, while three inline handlers build their query from a route value. Every route requires
 * JWT authorization and goes through PrepareDefaultResult, which sends the query and passes the
 * reply to ResolveResult to choose the status code. RegisterMinimalAPI returns the same
 * application so it can be chained during startup.
 */
using MediatR;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Infrastructure;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Queries;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Queries;
using Lorvomex.Detal.Server.Auth.Attributes;
using Lorvomex.Detal.Server.Shared.Extensions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using IResult = Microsoft.AspNetCore.Http.IResult;

namespace Lorvomex.Detal.Server.WebApi.Controllers;

public static class _MinimalAPI
{
    /// <summary>
    /// Each MapGet adds a route, so calling this a second time would register the same patterns
    /// again.
    /// </summary>
    public static WebApplication RegisterMinimalAPI(this WebApplication application)
    {
        // For these parameterless lookups the query object is created once here, and that same
        // instance is sent on every request to the route.
        application.MapGetWithRequest("api/Warehouses", new RetrieveAllWarehousesQuery());
        application.MapGetWithRequest("api/SalePriceTypes", new RetrieveAllSalePriceTypesQuery());
        application.MapGetWithRequest("api/Departments", new RetrieveAllDepartmentsQuery());
        application.MapGetWithRequest("api/PaymentRegistries", new RetrieveAllPaymentRegistriesQuery());
        application.MapGetWithRequest("api/UnitsOfMeasure", new RetrieveUnitsOfMeasurementQuery());
        // These routes need their own handler because the query depends on the int bound from the
        // path; a segment that is not an int fails binding and the handler is not called.
        application.MapGet("api/PaymentForms/ByPaymentRegister/{paymentRegisterId}",
            async (int paymentRegisterId, IMediator mediator) =>
            {
                var result = await PrepareDefaultResult(mediator,
                    new RetrieveAllPaymentFormsByPaymentRegistryQuery(paymentRegisterId));
                return result;
            })
            .RequireAuthorization(new JwtAuthorizeAttribute());
        application.MapGet("api/DocumentTypes/ByCharacter/{character}",
                async (int character, IMediator mediator) =>
                {
                    // The route int is cast straight to DocumentCharacter, so for example
                    // ByCharacter/2 sends the enum member whose value is 2.
                    var result = await PrepareDefaultResult(mediator,
                        new RetrieveDocumentTypesByCharacterQuery(
                            (LorvomexEnums.DocumentCharacter)character));
                    return result;
                })
            .RequireAuthorization(new JwtAuthorizeAttribute());
        application.MapGet("api/DocumentSeries/ByDocumentType/{documentTypeId}",
                async (int documentTypeId, IMediator mediator) =>
                {
                    var result = await PrepareDefaultResult(mediator,
                        new RetrieveDocumentSeriesByDocumentTypeQuery(documentTypeId));
                    return result;
                })
            .RequireAuthorization(new JwtAuthorizeAttribute());
        application.MapGetWithRequest("api/Sales/Catalogs", new RetrieveAllSaleCatalogsQuery());
        application.MapGetWithRequest("api/Sales/Kinds", new RetrieveAllSaleKindsQuery());
        application.MapGetWithRequest("api/Sales/Markers", new RetrieveAllSaleMarkersQuery());
        application.MapGetWithRequest("api/WarehouseDocuments/Catalogs", new RetrieveWarehouseDocumentCatalogsQuery());
        application.MapGetWithRequest("api/WarehouseDocuments/Kinds", new RetrieveWarehouseDocumentKindsQuery());

        return application;
    }

    /// <summary>
    /// Shared by every route; its failure callback returns 400 with the FailedResponse, the same as
    /// ResolveResult's own fallback, so the status codes come from ResolveResult alone.
    /// </summary>
    private static async Task<IResult> PrepareDefaultResult<T>(IMediator mediator,
        IRequest<Lorvomex.Detal.Server.Shared.Wrappers.IResult<T>> mediatorRequest)
    {
        var response = await mediator.Send(mediatorRequest);
        return ResolveResult(response,
            data => Results.Ok(data),
            (data, _) => Results.BadRequest(data)
        );
    }

    /// <summary>
    /// Wraps MapGet and attaches JWT authorization, so each call in RegisterMinimalAPI yields a
    /// protected route whose handler closes over mediatorRequest.
    /// </summary>
    private static RouteHandlerBuilder MapGetWithRequest<T>(this WebApplication application, string pattern,
        IRequest<Lorvomex.Detal.Server.Shared.Wrappers.IResult<T>> mediatorRequest)
    {
        return application.MapGet(pattern, async (IMediator mediator) =>
            {
                var result = await PrepareDefaultResult(mediator, mediatorRequest);
                return result;
            })
            .RequireAuthorization(new JwtAuthorizeAttribute());
    }

    /// <summary>
    /// Checks the reply in a fixed order and the first match wins: null gives 501, success passes
    /// Data to onSucceess, a validation failure gives 400, an exception result gives 500 as JSON,
    /// and any other failure goes to onFailure or, without one, to 400.
    /// </summary>
    private static IResult ResolveResult<T>(
        Lorvomex.Detal.Server.Shared.Wrappers.IResult<T>? result,
        Func<T, IResult> onSucceess,
        Func<FailedResponse, int?, IResult>? onFailure = null)
    {
        // A handler that returns no result at all is reported as 501, not as a 500 error.
        if (result is null)
        {
            return Results.StatusCode(StatusCodes.Status501NotImplemented);
        }

        if (result.IsSuccess)
        {
            return onSucceess(result.Data);
        }

        // Checked before the exception case, so a reply implementing both interfaces answers 400,
        // not 500.
        if (result is IFailedValidationResult failedValidationResult)
        {
            return Results.BadRequest(new FailedResponse(failedValidationResult.ErrorCode,
                failedValidationResult.Messages));
        }


        if (result is IExceptionResult exceptionResult)
        {
            // Results.Json with an explicit status keeps the FailedResponse as the body while
            // setting 500.
            return Results.Json(new FailedResponse(exceptionResult.ErrorCode,
                exceptionResult.Messages), statusCode: StatusCodes.Status500InternalServerError);
        }

        if (onFailure is not null)
        {
            // The error code is passed both inside the FailedResponse and on its own as an int?,
            // so the callback can pick a status from it.
            return onFailure(new FailedResponse(result.ErrorCode, result.Messages), result.ErrorCode);
        }

        return Results.BadRequest(new FailedResponse(result.ErrorCode, result.Messages));
    }

    /// <summary>
    /// The same mapping for replies that carry no data; on success onSucceess is called with no
    /// argument.
    /// </summary>
    private static IResult ResolveResult(
        Lorvomex.Detal.Server.Shared.Wrappers.IResult? result,
        Func<IResult> onSucceess,
        Func<FailedResponse, int?, IResult>? onFailure = null)
    {
        if (result is null)
        {
            return Results.StatusCode(StatusCodes.Status501NotImplemented);
        }

        if (result.IsSuccess)
        {
            return onSucceess();
        }

        if (result is IFailedValidationResult failedValidationResult)
        {
            return Results.BadRequest(new FailedResponse(failedValidationResult.ErrorCode,
                failedValidationResult.Messages));
        }


        if (result is IExceptionResult exceptionResult)
        {
            return Results.Json(new FailedResponse(exceptionResult.ErrorCode,
                exceptionResult.Messages), statusCode: StatusCodes.Status500InternalServerError);
        }

        if (onFailure is not null)
        {
            return onFailure(new FailedResponse(result.ErrorCode, result.Messages), result.ErrorCode);
        }

        return Results.BadRequest(new FailedResponse(result.ErrorCode, result.Messages));
    }


    /// <summary>
    ///     An <see cref="ObjectResult" /> that when executed will produce a Internal Server Error (500) response.
    /// </summary>
    [DefaultStatusCode(DefaultStatusCode)]
    private class InternalServerObjectResult : ObjectResult
    {
        /// <summary>
        /// Used by the attribute, which only declares the default code for API metadata, and by the
        /// constructors, because ObjectResult's StatusCode stays unset unless assigned.
        /// </summary>
        private const int DefaultStatusCode = StatusCodes.Status500InternalServerError;

        /// <summary>
        ///     Creates a new <see cref="InternalServerObjectResult" /> instance by using error.
        /// </summary>
        /// <param name="error">Contains errors to be returned to client.</param>
        public InternalServerObjectResult([ActionResultObjectValue] object error) : base(error)
        {
            StatusCode = DefaultStatusCode;
        }

        /// <summary>
        ///     Creates a new <see cref="InternalServerObjectResult" /> instance by using modelState.
        /// </summary>
        /// <param name="modelState">
        ///     A container for errors in model state which will be returned to client in response body as an array
        ///     of serialized error objects.
        /// </param>
        public InternalServerObjectResult([ActionResultObjectValue] ModelStateDictionary modelState)
            : base(new SerializableError(modelState))
        {
            if (modelState == null)
            {
                throw new ArgumentNullException(nameof(modelState));
            }

            StatusCode = DefaultStatusCode;
        }
    }
}
