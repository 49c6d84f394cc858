/*
 * Record query extending RetrieveSystemInformationQuery with an optional API address, parsed once
 * in the constructor and exposed get-only.
 */
using MediatR;
using System;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;

namespace Lorvomex.Detal.Common.Application.Features.Common.Queries
{
    public record CustomRetrieveSystemInformationQuery : RetrieveSystemInformationQuery
    {
        public Uri? ApiUri { get; }

        public CustomRetrieveSystemInformationQuery(string? address)
        {
            // A null address leaves ApiUri null; any other string goes through the Uri
            // constructor, which throws UriFormatException for relative or malformed input, so
            // callers must pass an absolute address or null.
            if (address != null)
            {
                ApiUri = new Uri(address);
            }
        }
    }
}
