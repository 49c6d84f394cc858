/*
 * Exception thrown when a non-weight unit has a fractional multiplier.
 */
using System;

namespace Lorvomex.Detal.Common.Business.Exceptions;

public class NonIntegerConverterException: Exception
{
    public NonIntegerConverterException(string exc) : base(exc)
    {
    }
}
