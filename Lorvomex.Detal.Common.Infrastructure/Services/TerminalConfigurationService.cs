/*
 * Reads and writes a company's POS terminal settings, each field held as its own setting record
 * keyed by company id and a WellKnown.ClientSetting guid, with all traffic going through MediatR.
 * GetTerminalConfigurationAsync sends one retrieve query per field, one after another, and builds
 * a POSSettingsModel, giving each field its own fallback when a query fails or holds no value.
 * SaveTerminalConfigurationAsync sends one add/edit command per field, using the same guids, so
 * saved values are found by the next read. Both methods need a current company id and throw before
 * any request without one. Nothing is cached between calls.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.Common.Application;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Interfaces;
using static Lorvomex.Detal.Common.Application.Models.POSSettingsModel;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

/// <summary>
/// Each POSSettingsModel property maps to exactly one setting guid, and the read and the write for
/// a field must use the same guid for values to round-trip.
/// </summary>
public class TerminalConfigurationService : ITerminalConfigurationService
{
    /// <summary>
    /// Carries every query and command; the class does no storage of its own.
    /// </summary>
    private readonly IMediator mediator;
    /// <summary>
    /// Its CompanyId is checked for null once at the start of each method and then read again for
    /// every request that follows.
    /// </summary>
    private readonly ICurrentCompanyService currentCompanyService;

    public TerminalConfigurationService(ICurrentCompanyService currentCompanyService, IMediator mediator)
    {
        this.currentCompanyService = currentCompanyService;
        this.mediator = mediator;
    }

    /// <summary>
    /// Sends eleven queries in object-initializer order, each awaited before the next starts, so
    /// the total time is the sum of eleven round trips. When a query fails, string fields become
    /// null, Protocol becomes null, TerminalPort and TerminalKeyVersion become 0, Timeout becomes
    /// 3600 and IsTerminalWithPrinter becomes false.
    /// </summary>
    public async Task<POSSettingsModel> GetTerminalConfigurationAsync()
    {
        // Thrown before any query, so the caller never gets a partly filled model for a missing
        // company.
        if (currentCompanyService.CompanyId == null)
            throw new Exception("Not logged in!");

        // Protocol is set only when the query succeeds and holds an integer, which is cast
        // straight to TerminalModelType, so a stored 2 becomes the enum member with value 2.
        // String fields check only IsSuccess, so a successful record with a null ValueString still
        // yields null. Timeout falls back to 3600 only when there is no integer; a stored 0 reads
        // back as 0.
        return new POSSettingsModel()
        {
            Protocol =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_PROTOCOL
            })) is { IsSuccess: true, Data.ValueInt: not null } res
                ? (TerminalModelType)(res.Data?.ValueInt ?? 0) 
                : null,
            
            TerminalID = (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_ID
            })) is { IsSuccess: true } resTerminalID 
                ? resTerminalID.Data.ValueString
                : null,
            
            
            LocalInterfaceId =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_LOCALINTERACEID
            })) is { IsSuccess: true } resLocalInterfaceId
                ? resLocalInterfaceId.Data.ValueString
                : null,
            
            TerminalIp =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_IP
            })) is { IsSuccess: true } resTerminalIp
                ? resTerminalIp.Data.ValueString
                : null,
            
            TerminalPort =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_PORT
            })) is { IsSuccess: true, Data.ValueInt: not null } resTerminalPort
                ? resTerminalPort.Data.ValueInt.Value
                : default,
            
            Timeout =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TIMEOUT
            })) is { IsSuccess: true, Data.ValueInt: not null } resTimeout
                ? resTimeout.Data.ValueInt.Value
                : 3600,

            TerminalName = (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TERMINAL_NAME
            })) is { IsSuccess: true } resTerminalName
                ? resTerminalName.Data.ValueString
                : null,
            
            TerminalKeyName = (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_NAME
            })) is { IsSuccess: true } resTerminalKeyName
                ? resTerminalKeyName.Data.ValueString
                : null,
            
            IsTerminalWithPrinter = (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TERMINAL_PRINTER_PRINTOUT
            })) is { IsSuccess: true } resWithPrinter
                ? resWithPrinter.Data.ValueBool ?? false
                : false,

            TerminalKeyPassword = (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_PASSWORD
            })) is { IsSuccess: true } resTerminalKeyPassword
                ? resTerminalKeyPassword.Data.ValueString
                : null,
                
            TerminalKeyVersion =  (await mediator.Send(new RetrieveSettingByCompanyAndGuidQuery()
            {
                CompanyId = currentCompanyService.CompanyId.Value,
                Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_VERSION
            })) is { IsSuccess: true, Data.ValueInt: not null } resTerminalKeyVersion
                ? resTerminalKeyVersion.Data.ValueInt.Value
                : default,
        };
    }

    /// <summary>
    /// Sends eleven commands in sequence, each awaited before the next. Their results are not
    /// inspected. An exception from one command stops the rest, and this method does not undo the
    /// settings already written.
    /// </summary>
    public async Task SaveTerminalConfigurationAsync(POSSettingsModel model)
    {
        // Checked before the first write, so a missing company leaves every setting untouched.
        if (currentCompanyService.CompanyId == null) throw new Exception("Not logged in!");
        
        // A null Protocol is stored as a null ValueInt, which the read maps back to a null
        // Protocol.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_PROTOCOL,
            Code = "POS_PROTOCOL",
            ValueInt = (int?)model.Protocol
        });
        
        
        // Stored as ValueString and returned unchanged by the read.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_ID,
            Code = "POS_ID",
            ValueString = model.TerminalID
        });
        
        
        // Uses the guid the read uses for LocalInterfaceId; the Code string is sent alongside, and
        // the read here does not use it.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_LOCALINTERACEID,
            Code = "POS_LOCALIP",
            ValueString = model.LocalInterfaceId,
        });
        
        
        // Stored as the model's string, with no format check here.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_IP,
            Code = "POS_IP",
            ValueString = model.TerminalIp,
        });
        
        
        // A saved port of 0 reads back as 0, the same as a port that was never saved.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_PORT,
            Code = "POS_PROT",
            ValueInt = model.TerminalPort
        });
        
        
        // Once saved, the stored value replaces the read's 3600 fallback, so saving 0 reads back
        // as 0.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TIMEOUT,
            Code = "POS_TIMEOUT",
            ValueInt = model.Timeout
        });
        
        
        
        
        // Stored as ValueString; the read returns null only when the query fails or the value is
        // null.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TERMINAL_NAME,
            Code = "POS_TERMINAL_NAME",
            ValueString = model.TerminalName
        });
       
      

        // Stored as ValueBool; the read turns a missing or null value into false.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TERMINAL_PRINTER_PRINTOUT,
            Code = "POS_TERMINAL_PRINTER_PRINTOUT",
            ValueBool = model.IsTerminalWithPrinter
        });
        
        
       
        
        // Stored and read back as a plain ValueString under its own guid.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_NAME,
            Code = "POS_TERMINAL_KEY_NAME",
            ValueString = model.TerminalKeyName
        });
        

        // Goes through the same setting command as the other strings and is read back as
        // ValueString.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_PASSWORD,
            Code = "POS_TERMINAL_KEY_PASSWORD",
            ValueString = model.TerminalKeyPassword
        });

        // Stored as ValueInt; when the query fails or holds no integer, the read gives 0.
        await mediator.Send(new Application.Features.Settings.Commands.AddEditSettingByCompanyIdAndGuidCommand()
        {
            CompanyId = currentCompanyService.CompanyId.Value,
            Guid = WellKnown.ClientSetting.POS_TERMINAL_KEY_VERSION,
            Code = "POS_TERMINAL_KEY_VERSION",
            ValueInt = model.TerminalKeyVersion
        });
    }

}
