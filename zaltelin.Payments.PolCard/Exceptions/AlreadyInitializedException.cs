/*
 * Exception with no message and no members of its own.
 */
using System;


namespace zaltelin.Payments.PolCard.Exceptions
{
    public class AlreadyInitializedException : Exception
    {
        public AlreadyInitializedException() { }
    }
}
