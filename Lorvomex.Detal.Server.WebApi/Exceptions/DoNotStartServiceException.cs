/*
 * Parameterless exception type adding nothing to the inherited Exception members.
 */
using System;
namespace Lorvomex.Detal.Server.WebApi.Exceptions;

public class DoNotStartServiceException : Exception
{
    public DoNotStartServiceException()
    {
    }
}
