/*
 * Saves new database connection settings only after showing that they work. The stored default
 * connection string serves as a template, and the request's server, user, password and database
 * name replace those parts of it. DetalServerGuard then checks the connection and the database
 * version before the writable options are updated. Any failure leaves the stored configuration
 * unchanged and returns a failed result with an error code.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Infrastructure.Exceptions;
using Lorvomex.Detal.Server.Infrastructure.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data.SqlClient;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Awesome.Net.WritableOptions;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Command
{
    public class SaveDbConfigurationCommandHandler : IRequestHandler<SaveDbConfigurationCommand, IResult>
    {
        private readonly IWritableOptions<ConnectionStringsOptions> connectionStringsOptions;
        private readonly ILogger<SaveDbConfigurationCommandHandler> logger;

        public SaveDbConfigurationCommandHandler(IWritableOptions<ConnectionStringsOptions> connectionStringsOptions, ILogger<SaveDbConfigurationCommandHandler> logger)
        {
            this.connectionStringsOptions = connectionStringsOptions;
            this.logger = logger;
        }

        public Task<IResult> Handle(SaveDbConfigurationCommand request, CancellationToken cancellationToken)
        {
            var defaultConnectionString = connectionStringsOptions.Value.Default;
            // Without a stored template there is nothing to build from, so the handler stops with
            // SETUP_EMPTY_CONNECTION_STRING.
            if (string.IsNullOrEmpty(defaultConnectionString))
            {
                logger.LogCritical("Default connection string is empty. App settings file is broken");
                return Result.FailAsync(ErrorCode.SETUP_EMPTY_CONNECTION_STRING);
            }

            SqlConnectionStringBuilder? builder = null;
            try
            {
                // Starting from the existing string keeps any other keywords it already holds;
                // only the four parts set below are replaced.
                builder = new(defaultConnectionString);
                builder.DataSource = request.SqlServer;
                builder.UserID = request.SqlUser;
                builder.Password = request.SqlPassword;
                builder.InitialCatalog = request.DbName;

                var guard = new DetalServerGuard(builder.ConnectionString);
                // The connection is checked before the version, and saving comes last, so an
                // unreachable server or a wrong version throws before anything is written.
                guard.CheckConnection();
                guard.CheckVersion(Program.ExpectedLorvomexVersion);
                connectionStringsOptions.Update(x => x.Default = builder.ConnectionString);

                return Result.SuccessAsync();
            }
            catch (DetalServerUnavailableException e)
            {
                // Guard failures carry their own message and error code, and both are passed back
                // to the caller; they are logged only as warnings.
                logger.LogWarning(e, "Exception occured while checking Lorvomex ERP Handel database availability");
                return Result.FailAsync(e.Message, e.ErrorCode);
            }
            catch (Exception e)
            {
                // Any other exception, including a malformed template string or a failure while
                // writing the options, is logged as critical and reported with a generic setup
                // error code.
                logger.LogCritical(e, "Unexpected exception occured while saving database connection configuration");
                return Result.FailAsync(ErrorCode.SETUP_UNEXCPECT_ERROR);
            }
        }
    }
}
