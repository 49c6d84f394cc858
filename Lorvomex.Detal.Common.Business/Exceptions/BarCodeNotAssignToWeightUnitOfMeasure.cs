/*
 * Exception thrown when a barcode's unit of measure is not a weight unit.
 */
using System;

namespace Lorvomex.Detal.Common.Business.Exceptions;

public class BarCodeNotAssignToWeightUnitOfMeasure :Exception
{
    public BarCodeNotAssignToWeightUnitOfMeasure(string exc):base(exc)
    {
    }
}
