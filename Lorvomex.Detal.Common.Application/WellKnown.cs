/*
 * Shared constants and small enums for the client: search and photo quality choices with
 * Description labels, fixed GUID keys for stored client settings grouped by device, and a
 * request-path filter that decides which HTTP paths are left out of logging. The nested namespace
 * block places everything in Lorvomex.Detal.Common.Application.WellKnown.
 */
using System;
using System.ComponentModel;
using System.Linq;

namespace Lorvomex.Detal.Common.Application
{
    namespace WellKnown
    {
        /// <summary>
        /// Description labels are read only through reflection, so renaming a member changes its
        /// ToString form but not its label.
        /// </summary>
        public enum SearchMode
        {
            [Description("Kategoria")]
            Category,
            [Description("Towar")]
            Product
        }

        public enum PhotoQuality
        {
            [Description("Niska")]
            Low,
            [Description("Średnia")]
            Medium,

            /// <summary>
            /// The aliases share the numbers of Low and Medium, so either name compares equal and
            /// parses to the same value.
            /// </summary>
            LowResolution = Low,
            MediumResolution = Medium,
        }

        /// <summary>
        /// Guid cannot be const, so these keys are static readonly and cannot serve as switch case
        /// constants or attribute arguments; each value must stay unique to tell the settings
        /// apart.
        /// </summary>
        public static class ClientSetting
        {
            //system
            public static readonly Guid COMPANY_LAST_LOGGED = new Guid("AFEBAA0A-05D7-4DE5-8228-0B159FB61676");
            // fiscalprinter
            public static readonly Guid FISCALPRINTER_LOCALINTERFACEID = new Guid("4B5DA3F4-23F5-44E1-A764-18CB3031CC88");
            public static readonly Guid FISCALPRINTER_IP = new Guid("921D42FC-23FB-4ED3-B184-B330A47E2163");
            public static readonly Guid FISCALPRINTER_PORT = new Guid("CCD21A23-679B-4D21-B961-E5B28F319FBE");
            public static readonly Guid FISCALPRINTER_PAGECODING = new Guid("09CBB3DE-7EBF-4923-B570-E5387C77A428");
            public static readonly Guid FISCALPRINTER_PROTOCOL = new Guid("29D1BC2F-F6D7-44EE-84D2-AD702AB4260A");

            //general settings
            public static readonly Guid CATEGORY_SEARCH_MODE = new Guid("32E50745-E931-431C-8FB7-FFBFE007BD43");
            public static readonly Guid CATEGORY_PHOTO_QUALITY = new Guid("14C8C113-3794-4344-B5CC-6CDD5B63388D");
            
            // pos
            public static readonly Guid POS_PROTOCOL = new Guid("5548EFB5-CB6C-442A-8A89-7249733F4683");
            public static readonly Guid POS_LOCALINTERACEID = new Guid("57A6B130-92DF-480A-BDF5-33AB44073BCF");
            public static readonly Guid POS_ID = new Guid("578F7118-A31B-4A4D-B6D9-07F306E44532");
            public static readonly Guid POS_IP = new Guid("70D52378-C355-44F6-B601-4E8E9BBF2C06");
            public static readonly Guid POS_PORT = new Guid("C09D3246-800A-49D5-9A59-F24D0482C97B");
            public static readonly Guid POS_TIMEOUT = new Guid("A02FC06B-7EB9-46C6-98B5-991A33B525EC");

            public static readonly Guid POS_TERMINAL_NAME = new Guid("FC3E9B68-E11F-49B5-A3F7-37112994E770");            
            public static readonly Guid POS_TERMINAL_KEY_NAME = new Guid("FA60E5BE-F38E-4B02-A614-D4E22EE2CD8F");            
            public static readonly Guid POS_TERMINAL_KEY_PASSWORD = new Guid("3B324DBC-47BC-4C16-8DBF-A261C57BCD65");            
            public static readonly Guid POS_TERMINAL_KEY_VERSION = new Guid("43E2D506-36D3-402E-BAFB-8671A26B09AF");            
            public static readonly Guid POS_TERMINAL_PRINTER_PRINTOUT = new Guid("B1817C4B-FE8B-4289-A796-3657EE2D3AF0");

            //scale
            public static readonly Guid SCALE_MODEL = new Guid("54E7D8C0-A566-410E-AB52-6EB726362799");
            public static readonly Guid SCALE_PORT = new Guid("432549C0-E113-4A68-A8D4-A2CEB46B1053");
            public static readonly Guid SCALE_BAUDRATE = new Guid("49612D18-08C1-4F31-81B2-6BDBC045DF19");
            public static readonly Guid SCALE_PARAMETERS = new Guid("39164847-3324-48BE-9AD7-C7F0C37A3B15");

            // label printer
            public static readonly Guid LABELPRINTER_IP = new Guid("DDF009AF-AE3B-406C-9766-86C7505E7FD7");
            public static readonly Guid LABELPRINTER_DPI = new Guid("509A9407-8855-45BD-8D50-6A10C0DFFDF6");
            public static readonly Guid OUT_OF_STOCK_PRODUCT = new Guid("88C81A6D-83FA-4693-944E-679CFF5E00C7");
        }

        public static class RequestLogging
        {
            /// <summary>
            /// ShouldSkip compares these entries as whole strings, not as prefixes.
            /// </summary>
            public static string[] SKIP_LOGGING_PATHS = new[]
            {
                "/api/Status/Ping",
                "/api/ProductGroups"
            };

            /// <summary>
            /// Returns true to skip logging, and null, empty or whitespace paths are skipped. The
            /// two listed paths must match in full, ignoring case, so "/api/status/ping" is skipped
            /// while "/api/Status/Ping/" or "/api/Status/Ping?x=1" are logged. The auth and
            /// client-log fragments match anywhere in the path, so "/api/Auth/TokenInfo" is also
            /// skipped.
            /// </summary>
            public static bool ShouldSkip(string? path)
            {
                if (string.IsNullOrWhiteSpace(path))
                {
                    return true;
                }

                // Because IsNullOrWhiteSpace returned false, the nullable checker treats path as
                // non-null, so the Contains calls need no null-forgiving operator.
                return SKIP_LOGGING_PATHS.Contains(path, StringComparer.OrdinalIgnoreCase)
                    || path.Contains("/api/Auth/Token", StringComparison.OrdinalIgnoreCase)
                    || path.Contains("/api/Auth/Refresh", StringComparison.OrdinalIgnoreCase)
                    || path.Contains("/api/Diagnostics/client-logs", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>
        /// Explicit values pin the numbers, so reordering members keeps PrinterPrintout at 0 and
        /// TerminalPrintout at 1.
        /// </summary>
        public enum CardConfirmationPrintout
        { 
            PrinterPrintout = 0,
            TerminalPrintout=1
        }

        /// <summary>
        /// Values are implicit: ChangeToInvoice is 0, Continue 1 and Cancel 2. Inserting or
        /// reordering members changes them, and default(ChangeToInvoiceQuestion) is
        /// ChangeToInvoice.
        /// </summary>
        public enum ChangeToInvoiceQuestion
        {
            ChangeToInvoice,
            Continue,
            Cancel
        }

        /// <summary>
        /// Implicit numbering gives Invoice 0 and WarehouseDocument 1, so Invoice is also the
        /// default value.
        /// </summary>
        public enum DocumentConversionType
        { 
            Invoice,            
            WarehouseDocument,
        }
    }
}
