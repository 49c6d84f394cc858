/*
 * Thrown by PrepareContent when the POS data is longer than 64 characters.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class POSDataLengthException : Exception
    {
        public POSDataLengthException(string message) : base(message)
        {
        }
    }
}
