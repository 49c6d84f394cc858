/*
 * Loads the saved fiscal printer configuration into a dialog, lets the user pick a local
 * interface, page coding and protocol, and saves the result after validation. Each option list
 * comes from its own mediator query, and a failed query yields an empty list. The current
 * selection is found by matching against the saved model. If loading throws, the error is logged
 * and empty defaults are filled in so the dialog can still render. Saving first checks every
 * field, then copies the selections into the model, persists it and closes the dialog.
 */
#region

using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Client.Auth;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using System.Net;
using System.Threading.Tasks;

#endregion

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;
public partial class EditFiscalPrinterSettings
{
    /// <summary>
    /// Used only by the three list helpers at the end, each of which sends a single query.
    /// </summary>
    [Inject] private IMediator Mediator { get; set; } = null!;
    [CascadingParameter]
    public required MudDialogInstance MudDialog { get; set; }
    [Inject]
    public IFiscalPrinterConfigurationService ConfigurationService { get; set; } = null!;
    [Inject]
    public ILogger<EditFiscalPrinterSettings> Logger { get; set; } = null!;

    /// <summary>
    /// Starts as true so the first render, before OnInitializedAsync finishes, shows the loading
    /// state.
    /// </summary>
    private bool isLoading = true;
    public FiscalPrinterSettingsModel Model { get; set; }
    private List<RetrieveLocalInterfacesQueryResponse> LocalIpAddresses { get; set; }
    public RetrieveLocalInterfacesQueryResponse? SelectedAddress { get; set; }
    private List<RetrievePageCodingQueryResponse> PageCodings { get; set; }
    public RetrievePageCodingQueryResponse? SelectedPageCoding { get; set; }
    private List<RetrieveFiscalProtocolsQueryResponse> AvailableProtocols { get; set; }
    public RetrieveFiscalProtocolsQueryResponse? SelectedProtocol { get; set; }


    /// <summary>
    /// A null value means the field passed its last check. A non-null value holds the message set
    /// by ButtonSave_Clicked.
    /// </summary>
    public string? ProtocolError { get; private set; }
    public string? EncodingError { get; private set; }
    public string? IpError { get; private set; }
    public string? LocalIpError { get; private set; }
    public string? PortError { get; private set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            isLoading = true;
            Model = await ConfigurationService.GetConfigurationAsync();
            LocalIpAddresses = await getLocalIPAddresses();
            // With no saved interface and exactly one available, that one is preselected. A saved
            // id that is not a valid Guid, or a Guid missing from the list, leaves SelectedAddress
            // null.
            if (string.IsNullOrEmpty(Model.LocalInterfaceId) && LocalIpAddresses.Count == 1)
                SelectedAddress = LocalIpAddresses.FirstOrDefault();
            else if (!string.IsNullOrEmpty(Model.LocalInterfaceId))
            {
                if (Guid.TryParse(Model.LocalInterfaceId, out var savedGuid))
                {
                    SelectedAddress = LocalIpAddresses.FirstOrDefault(x => x.InterfaceID == savedGuid);
                }
            }

            PageCodings = await getCodingPages();
            // If the saved coding is not in the list, the selection stays null and saving is
            // blocked until the user picks one.
            SelectedPageCoding = PageCodings.FirstOrDefault(x => x.PageCoding == Model.PageCoding);

            AvailableProtocols = await getAvailableProtocols();
            SelectedProtocol = AvailableProtocols.FirstOrDefault(x => x.Protocol == Model.Protocol);
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Wystąpił błąd podczas otwierania ustawień drukarki fiskalnej");
            // The ??= operators keep any value already loaded before the exception and replace
            // only the nulls, so the markup never gets a null list.
            Model ??= new FiscalPrinterSettingsModel();
            LocalIpAddresses ??= new();
            PageCodings ??= new();
            AvailableProtocols ??= new();
        }
        finally
        {
            isLoading = false;
        }
    }

    private void ButtonCancel_Clicked()
    {
        MudDialog.Cancel();
    }

    private async Task ButtonSave_Clicked()
    {
        try
        {
            // All five checks run before any return, so every error message is refreshed in one
            // click rather than only the first failure.
            if (SelectedPageCoding == null)
            {
                EncodingError = "Kodowanie jest wymagane";
            }
            else
            {
                EncodingError = null;
            }
            if (!IPAddress.TryParse(Model.PrinterIP, out _))
            {
                IpError = "Niepoprawny adres IP drukarki";
            }
            else
            {
                IpError = null;
            }
            // A port is valid only in 1..65535. For example, 0 and 65536 are both rejected.
            if (Model.PrinterPort <= 0 || Model.PrinterPort > 65535)
            {
                PortError = "Niepoprawny port drukarki";
            }
            else
            {
                PortError = null;
            }
            if (SelectedAddress == null)
            {
                LocalIpError = "Lokalny interfejs jest wymagany";
            }
            else
            {
                LocalIpError = null;
            }
            if (SelectedProtocol == null)
            {
                ProtocolError = "Protokół jest wymagany";
            }
            else
            {
                ProtocolError = null;
            }
            // Saving continues only if every error is null or empty.
            if (!(string.IsNullOrEmpty(EncodingError) && string.IsNullOrEmpty(IpError) && string.IsNullOrEmpty(PortError) && string.IsNullOrEmpty(LocalIpError) && string.IsNullOrEmpty(ProtocolError)))
            {
                return;
            }
            isLoading = true;
            // SelectedAddress is non-null here because of the LocalIpError check. The same checks
            // justify the null-forgiving operators on the next two lines.
            Model.LocalInterfaceId = SelectedAddress?.InterfaceID.ToString();
            Model.PageCoding = SelectedPageCoding!.PageCoding;
            Model.Protocol = SelectedProtocol!.Protocol;
            await ConfigurationService.SaveConfigurationAsync(Model);
            // Reached only if the save did not throw. On an exception the dialog stays open and
            // the error is only logged.
            MudDialog.Close();
        }
        catch (Exception ex)
        {
            Logger.LogError(ex, "Wystąpił błąd podczas zapisu ustawień drukarki");
        }
        finally
        {
            // Also runs on the early return for validation errors, when isLoading was never set to
            // true.
            isLoading = false;
        }
    }

    private async Task<List<RetrieveLocalInterfacesQueryResponse>> getLocalIPAddresses()
    {
        // A failed result becomes an empty list, so a failed lookup shows no options and leaves
        // SelectedAddress null.
        var result = await Mediator.Send(new RetrieveLocalInterfacesQuery());
        if (result.IsSuccess)
        {
            return result.Data;
        }
        else
        {
            return new();
        }
    }
    private async Task<List<RetrievePageCodingQueryResponse>> getCodingPages()
    {
        // Same pattern as the interface lookup: on failure an empty list is returned, so no coding
        // can be selected.
        var result = await Mediator.Send(new RetrievePageCodingQuery());
        if (result.IsSuccess)
            return result.Data;
        else
            return new();
    }

    private async Task<List<RetrieveFiscalProtocolsQueryResponse>> getAvailableProtocols()
    {
        // On failure an empty list is returned, which leaves SelectedProtocol null and makes
        // saving report ProtocolError.
        var result = await Mediator.Send(new RetrieveFiscalProtocolsQuery());
        if (result.IsSuccess)
            return result.Data;
        else
            return new();
    }
}
