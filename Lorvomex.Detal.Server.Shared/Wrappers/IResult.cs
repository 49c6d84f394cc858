/*
 * Result contracts. IResult<out T> is covariant, so an IResult<string> can serve as
 * IResult<object>, and every generic result is also an IResult.
 */
namespace Lorvomex.Detal.Server.Shared.Wrappers
{
    using System;
    using System.Collections.Generic;

    public interface IResult
    {
        IReadOnlyList<String> Messages { get; }
        public String Message { get; }
        Boolean IsSuccess { get; }
        Int32? ErrorCode { get; }
    }

    public interface IResult<out T> : IResult
    {
        public T Data { get; }
    }
}
