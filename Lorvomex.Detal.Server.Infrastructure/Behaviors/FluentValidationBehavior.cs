/*
 * MediatR pipeline step that runs every registered FluentValidation validator for the request. If
 * any fail, it returns a failed result built from all their errors instead of calling the next
 * handler. Requests whose response type IFailedResultFactory does not support skip validation
 * entirely.
 */
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Infrastructure.Behaviors;
public class FluentValidationBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse> where TRequest : IRequest<TResponse>
{
    private readonly IEnumerable<IValidator<TRequest>> validators;
    private readonly IFailedResultFactory failedResultFactory;
    public FluentValidationBehavior(IEnumerable<IValidator<TRequest>> validators, IFailedResultFactory failedResultFactory)
    {
        this.validators = validators;
        this.failedResultFactory = failedResultFactory;
    }
    public Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        if(!failedResultFactory.IsSupportedResponse<TResponse>())
        {
            return next();
        }

        // Only failing results are kept. With no validators registered, the list is empty and the
        // request goes on to next.
        List<ValidationResult> validationResults = validators
            .Select(v=>v.Validate(request))
            .Where(r=>!r.IsValid)
            .ToList();
       
        if(validationResults.Any())
        {
            List<string> errors = new();
            foreach(ValidationResult validationResult in validationResults)
            {
                foreach(var error in validationResult.Errors)
                {
                    // Each error becomes text such as "[Quantity]: must be greater than 0", kept
                    // in validator order.
                    errors.Add($"[{error.PropertyName}]: {error.ErrorMessage}");
                }
            }
            // Returning here short-circuits the pipeline, so the handler never sees an invalid
            // request.
            return Task.FromResult(failedResultFactory.CreateFailResponse<TResponse>(errors));
        }

        return next();
    }
}
