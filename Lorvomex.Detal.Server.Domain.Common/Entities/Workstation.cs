/*
 * Entity that identifies a workstation by its machine name.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class Workstation : DefaultEntity
{
    public string MachineName { get; set; }
}
