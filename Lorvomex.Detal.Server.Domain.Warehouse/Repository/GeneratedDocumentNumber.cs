namespace Lorvomex.Detal.Server.Domain.Warehouse.Repository;

/// <summary>
/// Wygenerowany numer dokumentu.
/// </summary>
public record GeneratedDocumentNumber(
    string DocumentCode,
    int SerieNumber,
    short Period);
