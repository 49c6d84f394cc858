/*
 * Exception carrying only a fixed message, for a success result that cannot be translated.
 */
using System;

namespace Lorvomex.Detal.Common.Application.Exceptions
{
    public class CannotTranslateSuccessResult : Exception
    {
        public CannotTranslateSuccessResult() : base($"Cannot translate success result")
        {
        }
    }
}
