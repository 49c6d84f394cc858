using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Products.Entities;

public class UnitOfMeasure : DefaultEntity
{
    public int ElementId { get; set; }
    public bool IsWeight { get; set; }
    /// <summary>
    /// Stored as decimal(18,4), so at most four decimal places are kept.
    /// </summary>
    public decimal Converter { get; set; }
    public int DecimalsNumber { get; set; }
    /// <summary>
    /// Chooses the direction of VolumetricConverter. Rows that existed before the column was added
    /// default to false.
    /// </summary>
    public bool IsVolumetric { get; set; }
    
    /// <summary>
    /// przelicznik jednostki obliczeniowej na litry i na odwrót
    /// jeżeli IsVolumetric true to jest przelicznik z jednostki kalkulacyjnej na litry
    /// jeżeli IsVolumetric false to jest przelicznik z litrów na jednostkę kalkulacyjną
    /// </summary>
    public decimal VolumetricConverter { get; set; }
}
