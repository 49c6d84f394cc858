namespace Lorvomex.Detal.Common.Business.Receipt;

/// <summary>
/// Перечислитель типов документов
/// </summary>
public enum enumDocumentType
{
    /// <summary>
    /// Чек.
    /// </summary>
    Receipt,

    /// <summary>
    /// Инвойс.
    /// </summary>
    Invoice,

    /// <summary>
    /// Складской документ.
    /// </summary>
    /// <remarks>
    /// Только для целостности. На фискальник такие документы не попадают.
    /// </remarks>
    WarehouseDocument
}
