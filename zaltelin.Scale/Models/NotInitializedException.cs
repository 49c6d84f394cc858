/*
 * Thrown by ReConnect and CheckConnection when the port is used before Initialize has created a
 * connection.
 */
using System;
using System.Runtime.Serialization;

namespace zaltelin.Scale.Models
{
    [Serializable]
    public class NotInitializedException : Exception
    {
        public NotInitializedException()
        {
        }

        protected NotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}
