/*
 * Constant folder and installer file names. Referencing assemblies inline them, so edits need
 * those assemblies rebuilt.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
        public static class Files
        {
            public const string Root = "SecureStaticFiles";
            public const string WindowsClient = "Instalator Lorvomex Detal.exe";
            public const string AndroidClient = "Instalator Lorvomex Detal.apk";
        }
}
