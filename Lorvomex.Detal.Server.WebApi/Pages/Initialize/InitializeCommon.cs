namespace Lorvomex.Detal.Server.WebApi.Pages.Initialize;

/// <summary>
/// With no messages the text carries only the code, e.g. "Wystąpił błąd (kod 5)".
/// </summary>
public static class InitializeCommon
{
    /// <summary>Tekst błędu kroku konfiguracji: komunikaty wyniku albo jego kod.</summary>
    public static string ErrorText(IResult result)
        => result.Messages.Any() ? result.Message : $"Wystąpił błąd (kod {result.ErrorCode})";

    public static class CommonInitOptions
    {
    }
}
