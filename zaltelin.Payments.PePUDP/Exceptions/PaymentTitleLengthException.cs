/*
 * Thrown by PrepareContent when the payment title is longer than 42 characters.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class PaymentTitleLengthException : Exception
    {
        public PaymentTitleLengthException(string message) : base(message)
        {
        }
    }
}
