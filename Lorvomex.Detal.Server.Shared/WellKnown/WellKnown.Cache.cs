/*
 * Names cache entries. Fixed keys are constants, and per-entity keys append an integer to a
 * prefix, so DOCUMENT_SERIES(7) gives document_series_7.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
        public static class Cache
        {
            public const string SETTINGS = "settings";
            public const string VAT_RATES = "vat_rates";
            public const string IS_VALID_LICENCE = "is_valid_licence";
            public const string LICENCE = "licence";

            public static string DOCUMENT_TYPES(int character)
                => $"document_types_{character}";

            public static string DOCUMENT_SERIES(int documentTypeId)
                => $"document_series_{documentTypeId}";

            /// <summary>
            /// For workstation 5 the keys are workstation_settings_5 and workstation_5. An int
            /// renders only as digits or a minus sign, so these two key families never produce the
            /// same string.
            /// </summary>
            public static string WORKSTATION_SETTINGS(int workstationId)
                => $"workstation_settings_{workstationId}";

            public static string WORKSTATION(int workstationId)
                => $"workstation_{workstationId}";
        }
}
