/*
 * Shared constants for connection name, schemas, queue capacities and retries, plus an expected
 * version and a placeholder pattern. Consts are inlined into referencing assemblies; the static
 * members are not.
 */
namespace Lorvomex.Detal.Server.Shared.WellKnown
{
    using System;
    using System.Text.RegularExpressions;

        public class Program
        {
            public const string DefaultConnectionStringName = "Default";
            public const string TableScheme = "pos";
            public const string PermissionScheme = "POS";
            public const Int32 PublishReceiptQueueTaskCapacity = 5;
            public const Int32 PublishPaymentQueueTaskCapacity = 5;
            public const Int32 PublishWarehouseDocumentQueueTaskCapacity = 2;
            public const Int32 LoggedInUserCommandTaskCapacity = 50;
            public const Int32 PublishWarehouseDocumentRetryCount = 3;
            public const Int32 PublishWarehouseDocumentRetryDelayInSeconds = 5;
            public static Version ExpectedLorvomexVersion => new Version(26, 40, 1, 0);
            /// <summary>
            /// Matches {pos: then any one character, one or more word characters, then }. So
            /// {pos:xName} matches, but {pos:a} fails because at least two characters must follow
            /// the colon.
            /// </summary>
            public static Regex PlaceholderRegex = new Regex(@"{pos:.\w+}", RegexOptions.Compiled);
        }
}
