namespace Lorvomex.Detal.Server.Domain.Warehouse;

/// <summary>
/// Flagi relacji i korekt ERP używane przy korekcie WZ.
/// Kody ERP nie występują w repozytorium: wartości przyjęte, do potwierdzenia w bazie ERP.
/// </summary>
public enum FlagValue : short
{
    /// <summary>
    /// Values are set explicitly, so adding or reordering members never shifts them.
    /// </summary>
    CPozDSp = 1,
    Gotowe = 2
}
