/*
 * Thrown by PrepareContent when a Sell transaction's GUID is longer than 64 characters.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class TransactionGUIDLengthException : Exception
    {
        public TransactionGUIDLengthException(string message) : base(message)
        {
        }
    }
}
