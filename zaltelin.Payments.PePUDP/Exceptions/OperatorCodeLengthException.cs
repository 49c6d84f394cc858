/*
 * Thrown by PrepareContent when the operator code has more than four digits.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class OperatorCodeLengthException : Exception
    {
        public OperatorCodeLengthException(string message) : base(message)
        {
        }
    }
}
