/*
 * Reads and writes the current company's scale settings as four separate stored settings, model,
 * port, baud rate and connection parameters, each looked up by a well-known guid through the
 * mediator. GetScaleConfigurationAsync builds a ScaleSettingsModel field by field from four
 * queries, and SaveScaleConfigurationAsync writes the same four keys back with a readable code
 * beside each guid. Both require a logged-on company and throw otherwise.
 */
using MediatR;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.WellKnown;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class ScaleConfigurationService : IScaleConfigurationService
    {
        private readonly IMediator mediator;
        private readonly ICurrentCompanyService currentCompanyService;

        public ScaleConfigurationService(
            ICurrentCompanyService currentCompanyService,
            IMediator mediator
        )
        {
            this.currentCompanyService = currentCompanyService;
            this.mediator = mediator;
        }

        public async Task<ScaleSettingsModel> GetScaleConfigurationAsync()
        {
            // A CompanyId without a value counts as not logged in; the check runs before any
            // query, so nothing is read.
            if (!currentCompanyService.CompanyId.HasValue)
                throw new Exception("Not logged in!");

            // Any field whose query fails keeps the value this new model starts with.
            ScaleSettingsModel model = new ScaleSettingsModel();

            var result = await mediator.Send(
                new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_MODEL
                }
            );
            // A successful query with no data or no integer value casts 0 to the model enum
            // instead of keeping the model's starting value.
            if (result.IsSuccess)
                model.Model = (ScaleSettingsModel.ScaleModelType)
                    (result.Data?.ValueInt ?? default);

            result = await mediator.Send(
                new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_PORT
                }
            );
            if (result.IsSuccess)
                model.Port = result.Data.ValueString;

            result = await mediator.Send(
                new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_BAUDRATE
                }
            );
            if (result.IsSuccess)
            {
                // Baud rate and connection parameters are copied only when an integer is stored,
                // so a present but empty setting leaves the model value untouched.
                if (result.Data.ValueInt.HasValue)
                    model.BaudRate = result.Data.ValueInt;
            }
            result = await mediator.Send(
                new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_PARAMETERS
                }
            );
            if (result.IsSuccess)
            {
                if (result.Data.ValueInt.HasValue)
                    model.ConnectionParameters = result.Data.ValueInt;
            }
            return model;
        }

        public async Task SaveScaleConfigurationAsync(ScaleSettingsModel model)
        {
            if (!currentCompanyService.CompanyId.HasValue)
                throw new Exception("Not logged in!");

            // The four writes run one after another and their returned results are ignored; an
            // exception stops the remaining writes, leaving the earlier settings already saved.
            await mediator.Send(
                new AddEditSettingByCompanyIdAndGuidCommand()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_MODEL,
                    Code = "SCALE_MODEL",
                    ValueInt = (int)model.Model,
                }
            );
            await mediator.Send(
                new AddEditSettingByCompanyIdAndGuidCommand()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_PORT,
                    Code = "SCALE_PORT",
                    ValueString = model.Port
                }
            );
            // BaudRate and ConnectionParameters are written as they are, so a null in the model is
            // sent as a null ValueInt with no default substituted.
            await mediator.Send(
                new AddEditSettingByCompanyIdAndGuidCommand()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_BAUDRATE,
                    Code = "SCALE_BAUDRATE",
                    ValueInt = model.BaudRate
                }
            );
            await mediator.Send(
                new AddEditSettingByCompanyIdAndGuidCommand()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.SCALE_PARAMETERS,
                    Code = "SCALE_PARAMETERS",
                    ValueInt = model.ConnectionParameters
                }
            );
        }
    }
}
