/*
 * Feature flag names; the description of ReadCommitted refers to ReadCommitted isolation in
 * transactions.
 */
using System.ComponentModel;
using Microsoft.FeatureManagement;

namespace Lorvomex.Detal.DataAccess.Repositories;

public enum Features
{
    [Description("Użycie izolacji ReadCommitted w transakcjach")]
    ReadCommitted,
}
