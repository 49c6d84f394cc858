/*
 * Holds one fixed Guid, EVIDENTIAL, as static readonly because a Guid can't be const.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;

        public static class UnitOfMeasurement
        {
            public static readonly Guid EVIDENTIAL = new Guid("00000000-0000-0000-0000-000000000000");
        }
}
