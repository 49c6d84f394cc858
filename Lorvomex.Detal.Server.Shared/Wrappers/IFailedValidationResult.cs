/*
 * Same members as IExceptionResult but unrelated to it or IResult, so none converts implicitly.
 */
namespace Lorvomex.Detal.Server.Shared.Wrappers
{
    using System;
    using System.Collections.Generic;

    public interface IFailedValidationResult
    {
        Boolean IsSuccess { get; }
        Int32? ErrorCode { get; }

        IReadOnlyList<String> Messages { get; }
    }
}
