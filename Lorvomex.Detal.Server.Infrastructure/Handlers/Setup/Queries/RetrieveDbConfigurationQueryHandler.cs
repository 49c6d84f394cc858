/*
 * Reads the stored default connection string and splits it into server, user, database and
 * password for display. Any part that is empty or matches Program.PlaceholderRegex comes back as
 * an empty string, so placeholder values do not look like real settings. When no default
 * connection string is configured at all, the handler returns an empty response as a success.
 */
using MediatR;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Application.Features.Setup.Queries;
using Lorvomex.Detal.Server.Application.Features.Setup.Responses;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;
using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Queries
{
    public class RetrieveDbConfigurationQueryHandler : IRequestHandler<RetrieveDbConfigurationQuery, IResult<RetrieveDbConfigurationQueryResponse>>
    {
        private readonly Awesome.Net.WritableOptions.IWritableOptions<ConnectionStringsOptions> connectionStringsOptions;

        public RetrieveDbConfigurationQueryHandler(Awesome.Net.WritableOptions.IWritableOptions<ConnectionStringsOptions> connectionStringsOptions)
        {
            this.connectionStringsOptions = connectionStringsOptions;
        }

        /// <summary>
        /// All work here is synchronous, and the result is wrapped in a completed task through
        /// SuccessAsync.
        /// </summary>
        public Task<IResult<RetrieveDbConfigurationQueryResponse>> Handle(RetrieveDbConfigurationQuery request, CancellationToken cancellationToken)
        {
            var defaultConnectioString = connectionStringsOptions.Value.Default;
            if (string.IsNullOrEmpty(defaultConnectioString))
                return Result<RetrieveDbConfigurationQueryResponse>.SuccessAsync(new());

            // SqlConnectionStringBuilder parses the key/value pairs of the string and throws if
            // the stored string is not in a valid format.
            var connectionStringBuilder = new SqlConnectionStringBuilder(defaultConnectioString);
            string password = string.Empty;
            // The password is copied only when it is non-empty and not a placeholder; otherwise
            // the empty default from above is returned.
            if (!string.IsNullOrEmpty(connectionStringBuilder.Password) && !Program.PlaceholderRegex.IsMatch(connectionStringBuilder.Password))
            {
                password = connectionStringBuilder.Password;
            }

            return Result<RetrieveDbConfigurationQueryResponse>.SuccessAsync(new()
            {
                SqlServer = replacePlaceholder(connectionStringBuilder.DataSource),
                SqlUser = replacePlaceholder(connectionStringBuilder.UserID),
                DbName = replacePlaceholder(connectionStringBuilder.InitialCatalog),
                SqlPassword = password
            });

            // Null or empty input yields an empty string, and so does input matching the
            // placeholder pattern; anything else is returned unchanged, so a DataSource of "srv01"
            // stays "srv01".
            static string replacePlaceholder(string? text)
            {
                if (string.IsNullOrEmpty(text))
                    return string.Empty;

                if (Program.PlaceholderRegex.IsMatch(text))
                {
                    return string.Empty;
                }
                return text;
            }
        }
    }
}
