/*
 * Exception type without a message or extra data beyond the base Exception.
 */
using System;

namespace zaltelin.Payments.eService.Exceptions
{
    public class AlreadyInitializedException : Exception
    {
        public AlreadyInitializedException()
        {
        }
    }
}
