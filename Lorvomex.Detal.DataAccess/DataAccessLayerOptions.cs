namespace Lorvomex.Detal.DataAccess;

/// <summary>
///     Opcje konfiguracji.
/// </summary>
public class DataAccessLayerOptions
{
    /// <summary>
    ///     Nazwa connection-->string'a.
    /// </summary>
    public string ConnectionStringName { get; set; }
}
