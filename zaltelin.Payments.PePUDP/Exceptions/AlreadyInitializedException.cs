/*
 * Exception with only a parameterless constructor, so it carries no custom message.
 */
using System;

namespace zaltelin.Payments.PePUDP.Exceptions
{
    public class AlreadyInitializedException:Exception
    {
        public AlreadyInitializedException() : base()
        {
        }
    }
}
