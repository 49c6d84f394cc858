namespace Lorvomex.Detal.Windows.Client;
/// <summary>
///  Provides application-wide Windows Forms configuration.
/// </summary>
static class ApplicationConfiguration
{
    /// <summary>
    ///  Initializes the Windows Forms application configuration.
    /// </summary>
    public static void Initialize()
    {
        // All three calls must run before the first form or control is created, or they throw or
        // have no effect.
        System.Windows.Forms.Application.EnableVisualStyles();
        System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
        System.Windows.Forms.Application.SetHighDpiMode(HighDpiMode.SystemAware);
    }
}
