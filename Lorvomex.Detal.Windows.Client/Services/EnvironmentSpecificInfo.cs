/*
 * Reports Windows environment details: both version strings are read from this assembly, machine
 * name and OS come from Environment, and the platform is the fixed string "Windows".
 */
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Utils;
using System.Reflection;

namespace Lorvomex.Detal.Windows.Client.Services;

public class EnvironmentSpecificInfo : IEnvironmentSpecificInfo
{
    public string BuildVersion => ApplicationAssemblyVersion.GetFullVersion(Assembly.GetExecutingAssembly());

    public string Version => ApplicationAssemblyVersion.GetProductVersion(Assembly.GetExecutingAssembly());

    public string MachineName => Environment.MachineName;

    public string Platform => "Windows";
    public string OperatingSystem => Environment.OSVersion.VersionString;
}
