/*
 * Serializable exception with the usual constructor set. The protected constructor and
 * GetObjectData pass serialization info straight to Exception and add no fields.
 */
using System;
using System.Runtime.Serialization;

namespace zaltelin.Payments.PolCard.Exceptions
{
    [Serializable]
    public class PortAlreadyInUseException : Exception
    {
        public PortAlreadyInUseException() { }

        public PortAlreadyInUseException(string message) : base(message) { }

        public PortAlreadyInUseException(string message, Exception inner) : base(message, inner) { }

        protected PortAlreadyInUseException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            if (info == null)
                throw new ArgumentNullException("info");
            base.GetObjectData(info, context);
        }
    }
}
