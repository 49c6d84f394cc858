/*
 * Company-scoped setting identified by Code and Guid. Its value sits in one of several typed
 * nullable fields.
 */
using System;

namespace Lorvomex.Detal.Common.DAL.DTO;
public class Setting : DefaultEntityWithCompany
{    
    public string Code { get; set; }
    public Guid Guid { get; set; }
    public bool? ValueBool { get; set; }
    public DateTime? ValueDateTime { get; set; }
    public decimal? ValueDecimal { get; set; }
    public int? ValueInt { get; set; }
    public string ValueString { get; set; }
}
