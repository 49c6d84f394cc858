/*
 * Finishes database setup after the connection has been saved. It publishes the saved default
 * connection string, installs SQL modules and permissions using services from a fresh scope, and
 * marks the modules as installed. It then stores the client number and account-manager settings
 * through a SaveSettingCommand. The steps run in a fixed order, and any exception stops the
 * remaining steps and returns a plain failed result.
 */
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.DataAccess.Exceptions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Services;
using Lorvomex.Detal.Server.Application.Features.Common.Commands;
using Lorvomex.Detal.Server.Application.Features.Setup.Commands;
using Lorvomex.Detal.Server.Auth.Permissions;
using Lorvomex.Detal.Server.Infrastructure.Abstractions;
using Lorvomex.Detal.Server.Shared.Wrappers;
using static Lorvomex.Detal.Server.Application.Features.Common.Commands.SaveSettingCommand.Setting;
using static Lorvomex.Detal.Server.Shared.WellKnown.Setting;
using Awesome.Net.WritableOptions;
using Microsoft.Extensions.Options;
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Setup.Command
{
    public class UpdateDbCommandHandler : IRequestHandler<UpdateDbCommand, IResult>
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IConnectionStringContainer connectionStringContainer;
        private readonly IWritableOptions<ConnectionStringsOptions> connectionStringsOptions;
        private readonly ILogger<UpdateDbCommandHandler> logger;

        public UpdateDbCommandHandler(IServiceProvider serviceProvider, IConnectionStringContainer connectionStringContainer,
            IWritableOptions<ConnectionStringsOptions> connectionStringsOptions, ILogger<UpdateDbCommandHandler> logger)
        {
            this.serviceProvider = serviceProvider;
            this.connectionStringContainer = connectionStringContainer;
            this.connectionStringsOptions = connectionStringsOptions;
            this.logger = logger;
        }
        public async Task<IResult> Handle(UpdateDbCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Copies the connection string that SaveDbConfigurationCommandHandler wrote to the
                // options into the container under the key "Default", before any installer is
                // resolved.
                connectionStringContainer.AddOrUpdate("Default", connectionStringsOptions.Value.Default);

                // A dedicated scope gives the installers and the mediator their own scoped
                // instances; it is disposed when the method returns, after the awaited settings
                // save.
                using var scope = serviceProvider.CreateScope();

                var permissionInstaller = scope.ServiceProvider.GetRequiredService<IPermissionInstaller>();

                var sqlModulesInstaller = scope.ServiceProvider.GetRequiredService<ISqlModulesInstaller>();
                var mediator = scope.ServiceProvider.GetRequiredService<IMediator>();

                // Modules are installed before permissions, and MarkAsInstalled runs only after
                // both finish; if either one throws, the installation is not marked.
                sqlModulesInstaller.Install();
                permissionInstaller.Install<PermissionGroup, Shared.WellKnown.Permission>();

                sqlModulesInstaller.MarkAsInstalled();

                // Each setting is created from the constant's identifier (via nameof), the
                // constant itself and a value; four of the values come from the request, while
                // SALE_PRICE is always set to 4.
                await mediator.Send(new SaveSettingCommand(new()
                {
                    Create(nameof(CLIENT_NUMBER), CLIENT_NUMBER, request.ClientNumber),
                    Create(nameof(ACCOUNT_MANAGER_NAME), ACCOUNT_MANAGER_NAME, request.AccountManagerName),
                    Create(nameof(ACCOUNT_MANAGER_PHONE), ACCOUNT_MANAGER_PHONE, request.AccountManagerPhone),
                    Create(nameof(ACCOUNT_MANAGER_EMAIL), ACCOUNT_MANAGER_EMAIL, request.AccountManagerEmail),
                    Create(nameof(SALE_PRICE), SALE_PRICE, 4)
                }));


                return Result.Success();

            }
            catch (DbUpdateException)
            {

            }
            catch (Exception e)
            {
                logger.LogCritical(e, "Exception occured while upgrading Lorvomex Detal Api database");
            }

            // Both catch blocks end here: a DbUpdateException is caught without being logged,
            // other exceptions are logged above, and either way the result is a failure with no
            // message or error code.
            return Result.Fail();
        }
    }
}
