/*
 * Exception without a message, for an inconsistent domain state.
 */
using System;

namespace Lorvomex.Detal.Common.Business.Exceptions;

public class DomainInconsistencyException : Exception
{
    public DomainInconsistencyException() : base()
    {
    }
}
