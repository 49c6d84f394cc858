/*
 * Exception thrown when a product has no positive sale price.
 */
using System;

namespace Lorvomex.Detal.Common.Business.Exceptions;

public class MissingPriceException : Exception
{
    public MissingPriceException()
    {
    }
}
