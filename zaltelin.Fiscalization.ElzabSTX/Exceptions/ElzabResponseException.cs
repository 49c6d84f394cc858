/*
 * Exception that carries the numeric error code the printer reported, along with its description
 * text.
 */
using System;

namespace zaltelin.Fiscalization.ElzabSTX.Exceptions
{
    public class ElzabResponseException : Exception
    {
        public int ErrorCode { get; }

        public ElzabResponseException(int errorCode, string message) : base(message)
        {
            ErrorCode = errorCode;
        }
    }
}
