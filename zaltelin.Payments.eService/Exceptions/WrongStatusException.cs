/*
 * Exception type without a message or extra data beyond the base Exception.
 */
using System;

namespace zaltelin.Payments.eService.Exceptions
{
    public class WrongStatusException : Exception
    {
        public WrongStatusException()
        {
        }
    }
}
