/*
 * Reads and writes the current company's fiscal printer settings through MediatR, storing each
 * setting under its own key. GetConfigurationAsync sends one retrieval query for each of the five
 * keys and copies each successful value into a new model. SaveConfigurationAsync sends one
 * add-or-edit command for each key in turn, then publishes
 * FiscalPrinterConfigurationChangedNotification if the last write, the protocol, succeeds. Both
 * methods need the current company service to hold a company id and throw otherwise. The IP and
 * local interface are stored as strings, while port, page coding and protocol are stored as
 * integers.
 */
using zaltelin.Fiscalization.Abstractions.Enums;
using MediatR;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.WellKnown;
using System;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Services
{
    public class FiscalPrinterConfigurationService : IFiscalPrinterConfigurationService
    {
        private readonly IMediator mediator;
        private readonly ICurrentCompanyService currentCompanyService;

        public FiscalPrinterConfigurationService(ICurrentCompanyService currentCompanyService, IMediator mediator)
        {
            this.currentCompanyService = currentCompanyService;
            this.mediator = mediator;
        }

        /// <summary>
        /// A field keeps the model's default when its query fails or its stored integer is null;
        /// only Protocol falls back explicitly, to Protocol.ZS.
        /// </summary>
        public async Task<FiscalPrinterSettingsModel> GetConfigurationAsync()
        {
            if (!currentCompanyService.CompanyId.HasValue)
                throw new Exception("Not logged in!");

            var model = new FiscalPrinterSettingsModel();

            {
                // Each braced block scopes its own settingResult, so the same variable name can be
                // reused for every key.
                var settingResult = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.FISCALPRINTER_IP
                });
                if (settingResult.IsSuccess)
                {
                    model.PrinterIP = settingResult.Data.ValueString;
                }
            }

            {
                var settingResult = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.FISCALPRINTER_LOCALINTERFACEID
                });
                if (settingResult.IsSuccess)
                {
                    model.LocalInterfaceId = settingResult.Data.ValueString;
                }
            }

            {
                var settingResult = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.FISCALPRINTER_PORT
                });
                if (settingResult.IsSuccess)
                {
                    // ValueInt is nullable, so this check stops the cast from throwing when no
                    // integer was stored; PrinterPort then keeps its default.
                    if (settingResult.Data.ValueInt != null)
                    {
                        model.PrinterPort = (int)settingResult.Data.ValueInt;
                    }
                }
            }

            {
                var settingResult = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.FISCALPRINTER_PAGECODING
                });
                if (settingResult.IsSuccess)
                {
                    if (settingResult.Data.ValueInt != null)
                    {
                        // The cast does not check that the stored number is a defined PageCoding
                        // member; it passes through whatever integer SaveConfigurationAsync wrote.
                        model.PageCoding = (PageCoding)settingResult.Data.ValueInt;
                    }
                }
            }

            {
                var settingResult = await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
                {
                    CompanyId = currentCompanyService.CompanyId.Value,
                    Guid = ClientSetting.FISCALPRINTER_PROTOCOL
                });
                if (settingResult.IsSuccess)
                {
                    // Protocol is set on every path, from the stored value, on a null value or on
                    // a failed query, so the returned model always carries a protocol.
                    if (settingResult.Data.ValueInt != null)
                    {
                        model.Protocol = (Protocol)settingResult.Data.ValueInt;
                    }
                    else
                    {
                        model.Protocol = Protocol.ZS;
                    }
                }
                else
                {
                    model.Protocol = Protocol.ZS;
                }
            }

            return model;
        }

        /// <summary>
        /// Each write is awaited before the next starts. The results of the first four writes are
        /// not inspected, so a failure there does not stop the later writes.
        /// </summary>
        public async Task SaveConfigurationAsync(FiscalPrinterSettingsModel model)
        {
            if (!currentCompanyService.CompanyId.HasValue)
                throw new Exception("Not logged in!");

            await mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = ClientSetting.FISCALPRINTER_IP,
                Code = "FISCALPRINTER_IP",
                ValueString = model.PrinterIP
            });

            await mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = ClientSetting.FISCALPRINTER_LOCALINTERFACEID,
                Code = "FISCALPRINTER_LOCALIP",
                ValueString = model.LocalInterfaceId
            });

            await mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = ClientSetting.FISCALPRINTER_PORT,
                Code = "FISCALPRINTER_PORT",
                ValueInt = model.PrinterPort
            });

            // Enums are stored as their integer values and cast back in GetConfigurationAsync, so
            // these enum numbers must stay stable for saved settings to read back correctly.
            await mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = ClientSetting.FISCALPRINTER_PAGECODING,
                Code = "FISCALPRINTER_PAGECODING",
                ValueInt = (int)model.PageCoding
            });

            var res = await mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = ClientSetting.FISCALPRINTER_PROTOCOL,
                Code = "FISCALPRINTER_PROTOCOL",
                ValueInt = (int)model.Protocol
            });

            // Listeners are notified only when the protocol write succeeds, whatever the outcome
            // of the earlier writes.
            if (res.IsSuccess)
            {
                await mediator.Publish(new FiscalPrinterConfigurationChangedNotification());
            }
        }
    }
}
