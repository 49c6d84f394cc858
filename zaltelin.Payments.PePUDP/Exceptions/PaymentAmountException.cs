/*
 * Thrown by PrepareContent for more than two decimals or more than eight digits.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class PaymentAmountException : Exception
    {
        public PaymentAmountException(string message) : base(message)
        {
        }
    }
}
