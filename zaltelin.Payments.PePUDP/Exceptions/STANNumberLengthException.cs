/*
 * Thrown by PrepareContent when the STAN number has more than six digits.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class STANNumberLengthException : Exception
    {
        public STANNumberLengthException(string message) : base(message)
        {
        }
    }
}
