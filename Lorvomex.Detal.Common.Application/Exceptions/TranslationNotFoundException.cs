/*
 * Exception whose message embeds the FullName of the given type; passing null throws
 * NullReferenceException while the message is built.
 */
using System;

namespace Lorvomex.Detal.Common.Application.Exceptions
{
    public class TranslationNotFoundException : Exception
    {
        public TranslationNotFoundException(Type type) : base($"Could not found translation for type {type.FullName}")
        {
        }
    }
}
