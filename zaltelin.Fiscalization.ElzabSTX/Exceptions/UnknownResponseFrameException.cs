/*
 * Exception with a message only, thrown when a printer reply does not match the expected frame
 * pattern.
 */
using System;

namespace zaltelin.Fiscalization.ElzabSTX.Exceptions
{
    public class UnknownResponseFrameException : Exception
    {
        public UnknownResponseFrameException(string message) : base(message) { }
    }
}
