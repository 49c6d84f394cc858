namespace Lorvomex.Detal.Server.Shared.Wrappers
{
    using System;
    using System.Collections.Generic;

    /// <summary>Treść odpowiedzi API dla nieudanego żądania.</summary>
    public record FailedResponse(Int32? ErrorCode, IReadOnlyList<String> Messages)
    {
        /// <summary>
        /// 401 and 404 reuse HTTP status values. The codes above 599 cannot be HTTP statuses.
        /// </summary>
        public const Int32 Unauthorized = 401;
        public const Int32 NotFound = 404;
        public const Int32 ContractorIsArchived = 60404;
        public const Int32 ContractorAlreadyExistsException = 60409;
        public const Int32 ClientCardIsAlreadyInUse = 110409;
    }
}
