/*
 * Thrown by CheckConnection when a closed port still fails to open after ReConnect. It carries no
 * extra data.
 */
using System;
using System.Runtime.Serialization;

namespace zaltelin.Scale.Exceptions
{
    [Serializable]
    public class CannotConnectException : Exception
    {
        public CannotConnectException()
        {
        }

        protected CannotConnectException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
