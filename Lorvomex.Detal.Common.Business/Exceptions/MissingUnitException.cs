/*
 * Exception thrown when no unit of measure matches the scanned barcode.
 */
using System;

namespace Lorvomex.Detal.Common.Business.Exceptions;

public class MissingUnitException : Exception
{
    public MissingUnitException()
    {
    }
}
