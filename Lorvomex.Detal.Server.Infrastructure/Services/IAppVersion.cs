/*
 * Contract exposing the application's version as a System.Version value.
 */
using System;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

public interface IAppVersion
{
    Version Version { get; }
}
