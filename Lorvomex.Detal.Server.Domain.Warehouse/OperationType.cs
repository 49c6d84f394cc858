namespace Lorvomex.Detal.Server.Domain.Warehouse;

/// <summary>
/// Typy operacji magazynowych ERP używane przy korekcie WZ.
/// Kody ERP nie występują w repozytorium: wartości przyjęte, do potwierdzenia w bazie ERP.
/// </summary>
public enum OperationType : short
{
    /// <summary>
    /// The numbering skips 2, so no member maps to that value.
    /// </summary>
    PozDSp = 1,
    PozMRwSp = 3,
    CPozWM = 4,
    KPozWM = 5
}
