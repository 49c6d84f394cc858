/*
 * Row model for the module version table. The five nullable members match by name the columns that
 * CreateDefaultColumns adds; the last three match the columns that ModuleSqlVersionTable
 * describes.
 */
using System;

namespace Lorvomex.Detal.DataAccess.Modules.ModuleVersion;

public class ModuleSqlVersion
{
    public int? Id { get; set; }

    public int? CreatedBy { get; set; }

    public DateTime? CreatedAt { get; set; }

    public int? ModifiedBy { get; set; }

    public DateTime? ModifiedAt { get; set; }

    public Guid ModuleGuid { get; set; }

    public string ModuleDescription { get; set; } 

    public int ModuleVersion { get; set; }
}
