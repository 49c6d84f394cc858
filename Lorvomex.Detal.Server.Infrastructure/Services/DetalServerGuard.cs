/*
 * Checks a Lorvomex ERP Handel database by opening a connection, reading the installation mark and
 * comparing the stored database version. Every failure, including a failed query, ends as
 * DetalServerUnavailableException with a specific ErrorCode. Each check opens its own connection
 * and disposes it.
 */
using System.Data.SqlClient;
using Dapper;
using Lorvomex.Detal.Server.Application.Features;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;

namespace Lorvomex.Detal.Server.Infrastructure.Services;

/// <summary>
/// Sprawdza bazę danych Lorvomex ERP Handel: połączenie, znacznik instalacji Lorvomex Detal Api i wersję bazy.
/// </summary>
public class DetalServerGuard(string connectionString)
{
    private const string MARK_SQL = @"SELECT TOP(1) [inifile].[napis] FROM [HM].[INIFILE] inifile
        WHERE [inifile].[plik] = 'SMARTPOS' AND [inifile].[sekcja] = 'DB' AND [inifile].[klucz] = 'INIT'";

    private const string VERSION_SQL = @"SELECT TOP(1) [inifile].[napis] FROM [HM].[INIFILE] inifile
        WHERE [inifile].[plik] = 'HANDEL' AND [inifile].[sekcja] = 'DB' AND [inifile].[klucz] = 'VERSION'";

    /// <summary>
    /// Opens and then disposes a connection only to prove it can connect; any error becomes
    /// SETUP_DB_UNAVAILABLE.
    /// </summary>
    public void CheckConnection()
    {
        try
        {
            using var connection = new SqlConnection(connectionString);
            connection.Open();
        }
        catch (Exception e)
        {
            throw new DetalServerUnavailableException(ErrorCode.SETUP_DB_UNAVAILABLE, "Nie udało się połączyć z bazą danych Lorvomex ERP Handel", e);
        }
    }

    public void CheckMark()
    {
        var mark = Query(MARK_SQL, ErrorCode.SETUP_SERVER_INSTALLATION_NOT_VERIFIRED, "Nie udało się sprawdzić instalacji Lorvomex Detal Api");
        // Only the exact text "1" passes; a missing row (null) or any other value fails with
        // SETUP_API_NOT_INIT.
        if (mark != "1")
            throw new DetalServerUnavailableException(ErrorCode.SETUP_API_NOT_INIT, "Baza danych nie została zaktualizowana dla Lorvomex Detal Api");
    }

    public void CheckVersion(Version expectedVersion)
    {
        var text = Query(VERSION_SQL, ErrorCode.SETUP_LORVOMEX_VERSION_NOT_VERIFIED, "Nie udało się odczytać wersji bazy danych Lorvomex ERP Handel");
        // Equality is exact on all components. "1.2" parses to a Version without a build number,
        // so it does not equal 1.2.0; unparseable or missing text also fails.
        if (!Version.TryParse(text, out var version) || version != expectedVersion)
            throw new DetalServerUnavailableException(ErrorCode.SETUP_LORVOMEX_VERSION_INVALID,
                $"Nieobsługiwana wersja bazy danych Lorvomex ERP Handel: {text}. Wymagana wersja: {expectedVersion}");
    }

    /// <summary>
    /// QueryFirstOrDefault returns null when there is no row. Errors from opening the connection or
    /// running the query are both rethrown with the caller's errorCode and message.
    /// </summary>
    private string? Query(string sql, int errorCode, string message)
    {
        try
        {
            using var connection = new SqlConnection(connectionString);
            return connection.QueryFirstOrDefault<string>(sql);
        }
        catch (Exception e)
        {
            throw new DetalServerUnavailableException(errorCode, message, e);
        }
    }
}
