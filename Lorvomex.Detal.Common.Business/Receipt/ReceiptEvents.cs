namespace Lorvomex.Detal.Common.Business.Receipt;

/// <summary>
/// Делегат для взаимодействия.
/// </summary>
public delegate void ReceiptChanged();
