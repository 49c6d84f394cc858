/*
 * Result wrappers returned to callers. Success depends only on whether an error object was
 * supplied, and the generic variant also carries a typed payload next to the raw printer response.
 */
using zaltelin.Fiscalization.Abstractions.Interfaces;

namespace zaltelin.Fiscalization.ElzabSTX.Models
{
    public class FiscalizationResult : IFiscalizationResult
    {
        public IFiscalizationError Error { get; }
        public bool Succeded { get; }
        public string Response { get; }
        public FiscalizationResult(string response, FiscalizationError error)
        {
            Response = response;
            Error = error;
            // Succeded stays false whenever any error is passed in.
            if (Error == null)
            {
                Succeded = true;
            }
        }
    }

    public class FiscalizationResult<T> : FiscalizationResult, IFiscalizationResult<T>
    {
        public T Result { get; set; }
        public FiscalizationResult(string response, T obj, FiscalizationError error) : base(response, error)
        {
            Result = obj;
        }
    }
}
