/*
 * Entity holding one setting under a Code and a Guid, with one nullable column for each value
 * type. The class does not stop more than one value column from being set.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class Setting : DefaultEntity
{
    public string Code { get; set; }
    public Guid Guid { get; set; }
    public bool? ValueBool { get; set; }
    public DateTime? ValueDateTime { get; set; }
    public decimal? ValueDecimal { get; set; }
    public int? ValueInt { get; set; }
    public string ValueString { get; set; }
    public byte[] ValueBinary { get; set; }
}
