using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Models;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

/// <summary>
/// Provides validation and model access for configuring a wizard step that captures payment terminal connection
/// settings.
/// </summary>
/// <remarks>This component is typically used within a multi-step wizard to collect terminal-specific
/// information required for integration with payment systems. It exposes a method to validate user input before
/// allowing progression to the next step.</remarks>
public partial class PaymentTerminal : ComponentBase, ICompanyWizardStep
{
    /// <summary>
    /// Gets or sets the model that represents the wizard state and metadata.
    /// </summary>
    [Parameter]
    public CompanyWizardModel WizardModel { get; set; } = default!;

    public int Columns => 1;
    public string? TerminalIdError { get; set; }
    public string? IpError { get; set; }
    public string? PortError { get; set; }
    public string? TerminalNameError { get; set; }
    public string? TerminalKeyNameError { get; set; }
    public string? TerminalKeyPasswordError { get; set; }
    public string? TerminalKeyVersionError { get; set; }

    /// <summary>
    /// Validates the terminal configuration fields based on the selected payment terminal model.
    /// </summary>
    /// <remarks>Validation rules vary by the selected terminal model. For example, some models require a
    /// terminal ID, IP address, or port, while others may not require any further input. The method updates validation
    /// error messages accordingly. Call this method before processing or saving the configuration to ensure all required
    /// fields are valid.</remarks>
    /// <returns>true if all required fields for the selected payment terminal model are valid; otherwise, false.</returns>
    public async Task<bool> Validate()
	{
		// Model None returns true at once, before any error text is assigned.
		try
		{
		// Pomiń walidację dla Model = Brak
		if (WizardModel.SelectedModel == POSSettingsModel.TerminalModelType.None)
		{
			await Task.Delay(1);


			return true;
		}

		// Walidacja w zależności od wybranego modelu
		TerminalIdError = (WizardModel.SelectedModel == POSSettingsModel.TerminalModelType.Pep)
            ? (string.IsNullOrEmpty(WizardModel.TerminalId) ? "Id terminala nie może być pusty" : null)
            : null;

        // Walidacja IP i Portu dla eService (2) i PolCard (4)
        if (UsesIpAndPortFields(WizardModel.SelectedModel))
        {
            // IPAddress.TryParse accepts IPv6 as well as IPv4 text. The port must be within
            // 1..65535, so zero or a negative value fails.
            IpError = System.Net.IPAddress.TryParse(WizardModel.TerminalIp, out _) ? null : "Niepoprawny adres IP terminala";
            PortError = (WizardModel.TerminalPort > 0 && WizardModel.TerminalPort <= 65535) ? null : "Niepoprawny port terminala";
        }
        else
        {
            IpError = null;  // Brak walidacji dla nieistotnych modeli
            PortError = null;
        }

        // Walidacja IP terminala + Dodatkowe pola
        if (WizardModel.SelectedModel == POSSettingsModel.TerminalModelType.Adyen)
        {
            // Order matters here. Adyen is not in UsesIpAndPortFields, so the block above has just
            // set IpError to null, and this check must run afterwards to take effect. Adyen needs
            // an IP but no port.
            IpError = System.Net.IPAddress.TryParse(WizardModel.TerminalIp, out _) ? null : "Niepoprawny adres IP terminala";
            TerminalNameError = string.IsNullOrEmpty(WizardModel.TerminalName) ? "Niepoprawne Id terminala" : null;
            TerminalKeyNameError = string.IsNullOrEmpty(WizardModel.TerminalKeyName) ? "Niepoprawne Id klucza szyfrującego" : null;
            TerminalKeyPasswordError = string.IsNullOrEmpty(WizardModel.TerminalKeyPassword) ? "Niepoprawne hasło klucza szyfrującego" : null;
            // The key version must be at least 1.
            TerminalKeyVersionError = (WizardModel.TerminalKeyVersion > 0) ? null : "Niepoprawna wersja klucza szyfrującego";
        }
        else
        {
            TerminalNameError = null;
            TerminalKeyNameError = null;
            TerminalKeyPasswordError = null;
            TerminalKeyVersionError = null;
        }

        // Any field left with a message fails the step. Fields that do not apply to the chosen
        // model were set to null above, so they never block it.
        if (TerminalIdError != null || IpError != null || PortError != null || TerminalNameError != null || 
            TerminalKeyNameError != null || TerminalKeyPasswordError != null || TerminalKeyVersionError != null)
		{
            return false; // Jeśli walidacja zawiedzie, zwracamy false
        }


        await Task.Delay(1);

			return true; // Walidacja przebiegła poprawnie

		}
		finally
		{
			// Runs on every exit, including the early false return, so the new messages render.
			StateHasChanged();
		}
	}

    /// <summary>
    /// Determines whether the specified terminal model type requires both IP address and port fields.
    /// </summary>
    /// <param name="selectedModel">The terminal model type to evaluate.</param>
    /// <returns>true if the selected terminal model type is either eService or PolCard; otherwise, false.</returns>
    private static bool UsesIpAndPortFields(POSSettingsModel.TerminalModelType selectedModel)
    {
        // Only these two models take both an IP and a port. Adyen takes an IP alone and is
        // validated separately.
        return selectedModel is POSSettingsModel.TerminalModelType.CubeEService or POSSettingsModel.TerminalModelType.PolCard;
    }
}
