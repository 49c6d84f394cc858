/*
 * Serializable exception with the standard four constructors, each forwarding to the matching
 * Exception constructor. It adds no fields, so serialization only writes base Exception state.
 */
using System;
using System.Runtime.Serialization;

namespace zaltelin.Payments.eService.Exceptions
{
    [Serializable]
    public class ReadTimeoutException : Exception
    {
        public ReadTimeoutException()
        {
        }

        public ReadTimeoutException(string message) : base(message)
        {
        }

        public ReadTimeoutException(string message, Exception inner) : base(message, inner)
        {
        }

        protected ReadTimeoutException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }


        /// <summary>
        /// Throws ArgumentNullException for a null info before delegating, so the base serializer
        /// never receives null.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if(info == null)
            {
                throw new ArgumentNullException(nameof(info));
            }
            base.GetObjectData(info, context);
        }
    }
}
