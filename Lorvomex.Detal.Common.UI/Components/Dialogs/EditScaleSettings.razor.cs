/*
 * Drives a dialog for editing scale settings. On initialization it loads the serial ports through
 * the mediator, builds option lists from the BaudRate and ConnectionParameters enums, and loads
 * the saved configuration so matching options can be preselected. On save it closes any open scale
 * connection. Unless the model is Brak or no port is chosen, it then initializes the scale with
 * the selections and validates the connection, stopping with a message on failure. Finally it
 * writes the selections into Model, persists it and closes the dialog, so Model must be loaded
 * during initialization before saving.
 */
using zaltelin.Scale;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Responses;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.UI.Components.Layouts;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;

public partial class EditScaleSettings : ComponentBase
{
    private List<RetrieveSerialPortsQueryResponse> localPorts;
    private List<BaudRate> baudRates;
    private List<zaltelin.Scale.ConnectionParameters> connecionParameters;

    [Inject] IReceiptQueueService ReceiptQueue { get; set; }
    [Inject] IOSKService OSKService { get; set; }
    [Inject] INavigationService NavigationService { get; set; }
    [Inject] IWaiterService WaiterService { get; set; }
    [Inject] IDialogMessageService DialogMessageService { get; set; }
    [Inject] IMediator Mediator { get; set; }
    [Inject] IBarcodeScannerService BarcodeScanner { get; set; }
    
    [CascadingParameter] public MudDialogInstance MudDialog { get; set; }

    [Inject] public IScaleConfigurationService ScaleConfigurationService { get; set; }
    [Inject] public IDetalScaleService ScaleService { get; set; }
    [Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }
    [Inject] public ILogger<EditPOSSettings> Logger { get; set; }
    public ScaleSettingsModel Model { get; set; }
    protected RetrieveSerialPortsQueryResponse SelectedPort { get; set; }
    public ScaleSettingsModel.ScaleModelType SelectedModel { get; set; }
    /// <summary>
    /// Stays at 9600 when the saved configuration has no baud rate.
    /// </summary>
    protected BaudRate SelectedBaudRate { get; set; } = BaudRate._9600;
    protected zaltelin.Scale.ConnectionParameters SelectedConnectionParameters { get; set; }

    bool isLoading = true;

    protected override async Task OnInitializedAsync()
    {
        // The finally block clears this flag even when loading throws.
        isLoading = true;
        try
        {
            localPorts = await getLocalPorts();
            
            // Selections are picked from these lists, so each selected value is an enum member
            // that appears in its list.
            baudRates = [.. Enum<BaudRate>.ToList().Select(x => x.Enum)];
            connecionParameters = [.. Enum<zaltelin.Scale.ConnectionParameters>.ToList().Select(x => x.Enum)];
            
            Model = await ScaleConfigurationService.GetScaleConfigurationAsync();
            SelectedModel = Model.Model;
            
            if (!string.IsNullOrEmpty(Model?.Port))
                SelectedPort = localPorts.FirstOrDefault(x => x.PortName == Model.Port);
            if (Model?.BaudRate is not null)
                SelectedBaudRate = baudRates.FirstOrDefault(x => x == (BaudRate)Model.BaudRate);
            if (Model?.ConnectionParameters is not null)
                SelectedConnectionParameters = connecionParameters.FirstOrDefault(x => x == (zaltelin.Scale.ConnectionParameters)Model.ConnectionParameters);
            // For example, if the saved port is gone and exactly one port is found, that port is
            // chosen; with two or more ports, the selection stays empty.
            if (SelectedPort == null && localPorts.Count == 1)
                SelectedPort = localPorts.FirstOrDefault();
        }
        finally
        {
            isLoading = false;
        }
    }

    private void buttonCancel_Clicked()
    {
        MudDialog.Cancel();
    }
    private async Task buttonSave_Clicked()
    {
        try
        {
            // Closing first means Initialize reopens the scale with the new selections rather than
            // keeping the old connection.
            if (ScaleService.IsOpen())
                ScaleService.Close();
            // Choosing Brak or no port skips the connection test, but the settings are still
            // saved.
            if (SelectedModel != ScaleSettingsModel.ScaleModelType.Brak && !string.IsNullOrEmpty(SelectedPort?.PortName))
            {
                if (!ScaleService.Initialize(SelectedModel, SelectedPort?.PortName, SelectedBaudRate, SelectedConnectionParameters))
                {
                    await DialogMessageService.Message("Nie udało się połączyć z wagą, sprawdź czy waga jest podłączona do komputera i wybrano prawidłowy port.");
                    return;
                }
                if (!await ScaleService.ValidateConnection())
                {
                    await DialogMessageService.Message("Nie udało się nawiązać prawidłowego połączenia z wagą, sprawdź czy wybrane parametry są prawidłowe.");
                    // After a failed validation the scale is closed, so no connection is left
                    // open; a failed Initialize returns without calling Close.
                    ScaleService.Close();
                    return;
                }
            }

            Model.Model = SelectedModel;
            // With Brak the stored port is cleared, even if a port is still selected.
            Model.Port = SelectedModel == ScaleSettingsModel.ScaleModelType.Brak ? null : SelectedPort?.PortName;
            // Enum values are stored as their integer values, which OnInitializedAsync casts back.
            Model.BaudRate = (int)SelectedBaudRate;
            Model.ConnectionParameters = (int)SelectedConnectionParameters;

            await ScaleConfigurationService.SaveScaleConfigurationAsync(Model);

            // Reached only after saving succeeds, so an early return keeps the dialog open for
            // correction.
            MudDialog.Close();
        }
        catch (Exception ex)
        {
            // Exceptions are only logged; the dialog stays open and no message is shown.
            Logger.LogError(ex, "Wystąpił błąd podczas zapisu ustawień terminala płatniczego");
        }
    }

    private async Task<List<RetrieveSerialPortsQueryResponse>> getLocalPorts()
    {
        var result = await Mediator.Send(new RetrieveSerialPortsQuery());
        // A failed query yields an empty list, so the dialog opens with no ports instead of
        // throwing.
        if (result.IsSuccess)
            return result.Data;
        return new();
    }
}
