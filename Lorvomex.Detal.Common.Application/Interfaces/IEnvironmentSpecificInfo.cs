/*
 * Read-only contract for the build, machine, version, platform and operating system strings of the
 * running environment.
 */
using System;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IEnvironmentSpecificInfo
    {
        string BuildVersion { get; }
        string MachineName { get; }
        string Version { get; }
        string Platform { get; }
        string OperatingSystem { get; }
    }
}
