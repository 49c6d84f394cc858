/*
 * Entity describing a printable label: its LabelType, its dpi, height and width as plain integers,
 * its ZPL code text, and a default flag that nothing in this class keeps unique.
 */
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class Label : DefaultEntity
{
    public string Name { get; set; }
    public AppEnums.LabelType TypeOfLabel { get; set; }
    public int Dpi { get; set; }
    public int Height { get; set; }
    public int Width { get; set; }
    public string CodeZPL { get; set; }
    public bool IsDefault { get; set; }
}
