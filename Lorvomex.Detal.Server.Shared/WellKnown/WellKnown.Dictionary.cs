/*
 * Holds fixed Guid identifiers and one attribute name. The Guids differ from the same-named fields
 * in Dimension, so callers must qualify them by class.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;

        public static class Dictionary
        {
            public static readonly Guid PRODUCT_GROUP = new Guid("72AECE46-A66C-4A37-87BB-8C24B6472450");
            public static readonly Guid CORRECTION_REASON = new Guid("EB825741-2AE3-47E4-AD0E-2CC44875F4D2");

            public static class Attribute
            {
                public static readonly string PRODUCT_GROUP_ORDER = "Kolejność";
            }
        }
}
