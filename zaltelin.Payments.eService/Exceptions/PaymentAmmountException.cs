/*
 * Exception that only passes its message to the base Exception.
 */
using System;

namespace zaltelin.Payments.eService.Exceptions
{
    public class PaymentAmmountException : Exception
    {
        public PaymentAmmountException(string message) : base(message)
        {

        }
    }
}
