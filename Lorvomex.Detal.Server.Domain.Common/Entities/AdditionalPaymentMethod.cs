/*
 * Entity for a named additional payment method with a flag telling whether it is available; shared
 * members come from DefaultEntity.
 */
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.Server.Domain.Common.Entities;

public class AdditionalPaymentMethod : DefaultEntity
{
    public string Name { get; set; }
    public bool IsAvailable { get; set; }
}
