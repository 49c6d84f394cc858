/*
 * Reads and writes the label printer's IP address and DPI as per-company settings through MediatR
 * requests, using the company id from the current company service. Both methods throw a plain
 * Exception when no company id is set. Reading sends two queries and fills only the fields whose
 * query succeeded. Saving sends the IP command and then the DPI command, and publishes the change
 * notification only when the DPI command succeeds.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Wrappers = Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Common.Infrastructure.Services;
public class LabelPrinterConfigurationService : ILabelPrinterConfigurationService
{
	readonly IMediator mediator;
	readonly ICurrentCompanyService currentCompanyService;
	public LabelPrinterConfigurationService(ICurrentCompanyService currentCompanyService, IMediator mediator)
	{
		this.currentCompanyService = currentCompanyService;
		this.mediator = mediator;
	}

	/// <summary>
	/// Retrieves the label printer configuration.
	/// </summary>
	public async Task<LabelPrinterSettingsModel> GetConfigurationAsync()
	{
		// The guard runs before any request, so the CompanyId.Value reads below cannot throw on an
		// empty company id.
		if (!currentCompanyService.CompanyId.HasValue)
		{
			throw new Exception($"Not logged in!");
		}

		LabelPrinterSettingsModel model = new();

		var ip = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
		{
			CompanyId = currentCompanyService.CompanyId.Value,
			Guid = Lorvomex.Detal.Common.Application.WellKnown.ClientSetting.LABELPRINTER_IP
		});

		// A failed lookup leaves PrinterIP at the new model's default value instead of throwing.
		if (ip.IsSuccess)
		{
			model.PrinterIP = ip.Data.ValueString!;
		}

		var dpi = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
		{
			CompanyId = currentCompanyService.CompanyId.Value,
			Guid = Lorvomex.Detal.Common.Application.WellKnown.ClientSetting.LABELPRINTER_DPI
		});

		if (dpi.IsSuccess)
		{
			model.PrinterDpi = dpi.Data.ValueInt;
		}

		return model;
	}

	public async Task SaveConfigurationAsync(LabelPrinterSettingsModel model)
	{
		if (!currentCompanyService.CompanyId.HasValue)
		{
			throw new Exception($"Not logged in!");
		}

		await mediator.Send(new Lorvomex.Detal.Common.Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
		{
			CompanyId = currentCompanyService.CompanyId.Value,
			Guid = Lorvomex.Detal.Common.Application.WellKnown.ClientSetting.LABELPRINTER_IP,
			Code = "LABELPRINTER_IP",
			ValueString = model.PrinterIP,
		});

		// Only this second result decides whether the notification is sent, so a failed IP save
		// followed by a successful DPI save still publishes.
		var response = await mediator.Send(new Lorvomex.Detal.Common.Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
		{
			CompanyId = currentCompanyService.CompanyId.Value,
			Guid = Lorvomex.Detal.Common.Application.WellKnown.ClientSetting.LABELPRINTER_DPI,
			Code = "LABELPRINTER_DPI",
			ValueInt = model.PrinterDpi,
		});

		if (response.IsSuccess)
		{
			// The notification carries no values, so handlers that need the new settings have to
			// fetch them again.
			await mediator.Publish(new LabelPrinterConfigurationChangedNotification());
		}
	}
}
