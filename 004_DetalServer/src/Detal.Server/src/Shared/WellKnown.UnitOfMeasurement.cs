namespace Lorvomex.Detal.Server.Shared
{
    using System;

    public static partial class WellKnown
    {
        public static class UnitOfMeasurement
        {
            public static readonly Guid EVIDENTIAL = new Guid("00000000-0000-0000-0000-000000000000");
        }
    }
}
