/*
 * Immutable result of a fiscal printer operation. Success is derived from the absence of an error,
 * so a result with a null error counts as succeeded whatever its response text. The generic
 * subclass adds a typed value. Both classes offer Create factories that return the interface
 * types.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;

namespace zaltelin.Fiscalization.Abstractions
{
    public class FiscalizationResult : IFiscalizationResult
    {
        public FiscalizationResult(string response = null, IFiscalizationError error = null)
        {
            Response = response;
            Error = error;
        }

        /// <summary>
        /// A result created with no arguments counts as succeeded.
        /// </summary>
        public bool Succeded => Error == null;
        public IFiscalizationError Error { get; }
        public string Response { get; }

        public static IFiscalizationResult Create(string response, IFiscalizationError error) => new FiscalizationResult(response, error);
    }

    public class FiscalizationResult<T> : FiscalizationResult, IFiscalizationResult<T>
    {
        public FiscalizationResult(string response = null, T result = default, IFiscalizationError error = null) : base(response, error)
        {
            Result = result;
        }

        public T Result { get; }

        public static IFiscalizationResult<T> Create(string response, T result, IFiscalizationError error) => new FiscalizationResult<T>(response, result, error);
    }
}
