/*
 * Lets a parent bind a nullable decimal to MudBlazor's string-typed numeric field while the user
 * edits comma-separated text. DecimalValue parses the field's Value on read and writes text on
 * assignment. After the first render, the base ValueChanged is swapped so that each text change
 * reaches the parent as DecimalValueChanged. OnParametersSet installs a converter that tidies the
 * typed text.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components.Inputs;
public class MudNullableNumericFieldExt : MudNumericField<string>
{
    [Inject]
    IReceiptQueueService ReceiptQueue { get; set; }

    [Inject]
    IOSKService OSKService { get; set; }

    [Inject]
    INavigationService NavigationService { get; set; }

    [Inject]
    IWaiterService WaiterService { get; set; }

    [Inject]
    IDialogMessageService DialogMessageService { get; set; }

    [Inject]
    MediatR.IMediator Mediator { get; set; }

    [Inject]
    IBarcodeScannerService BarcodeScanner { get; set; }

    [Inject]
    IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Number of fraction digits kept, both by the getter's rounding and by the converter's
    /// truncation of typed text.
    /// </summary>
    [Parameter]
    public int Decimals { get; set; } = 2;

    [Parameter]
    public decimal? DecimalValue
    {
        get
        {
            if (string.IsNullOrWhiteSpace(Value))
            {
                return null;
            }
            // Trailing commas are trimmed so that half-typed text such as "12," still parses.
            // Parsing follows the current culture, and rounding toward zero truncates: "12,349"
            // with Decimals 2 gives 12.34 where comma is the decimal separator.
            if(decimal.TryParse(Value.TrimEnd(','), out decimal result)){
                return Math.Round(result, Decimals, MidpointRounding.ToZero);
            }
            return null;
        }
        set
        {
            if (value == null)
            {
                Value = string.Empty;
                return;
            }

            // Keeps unfinished text such as "5," or "5,0" when the value coming back from the
            // parent equals what that text parses to. Without this the round trip would rewrite it
            // to "5" and erase the comma mid-typing.
            if (Value != null
                && (Value.EndsWith(",") || Value.EndsWith(",0"))
                && decimal.TryParse(Value.TrimEnd(','), out decimal parsedValue)
                && parsedValue == value)
            {
                return;
            }

            Value = value.ToString(); 
        }
    }

    [Parameter]
    public EventCallback<decimal?> DecimalValueChanged { get; set; }

    protected override void OnAfterRender(bool firstRender)
    {
        if (firstRender)
        {
            // Done once, on the first render. The handler ignores its text argument and raises
            // DecimalValueChanged with DecimalValue parsed from Value.
            base.ValueChanged = EventCallback.Factory.Create<string>(this, OnInternalValueChanged);
        }
        base.OnAfterRender(firstRender);
    }

    private async Task OnInternalValueChanged(string val)
    {
        await DecimalValueChanged.InvokeAsync(DecimalValue);
    }

    protected override void OnParametersSet()
    {
        base.HideSpinButtons = true; 
        base.Underline = false;

        var converter = new Converter<string>();
        converter.GetFunc = text => {
            return text;
        };
        // With Decimals 2: ",5" becomes "0,5", "07" becomes "7", "1,2,3" loses only its last comma
        // to give "1,23", and "1,2345" is cut to "1,23". Blank text maps to null.
        converter.SetFunc = text =>
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            char commaChar = ',';
            // Handle numbers that start with a comma (add leading zero)
            if (text.StartsWith(commaChar))
            {
                text = "0" + text;
            }
            // Remove a leading zero unless it is followed by a comma
            if (text.Length >= 2 && text.StartsWith('0') && text[1] != commaChar)
            {
                text = text.Remove(0, 1);
            }
            // Remove duplicate commas
            if (text.IndexOf(commaChar) != text.LastIndexOf(commaChar))
            {
                text = text.Remove(text.LastIndexOf(commaChar), 1);
            }
            // Limit decimal places
            int commaIndex = text.IndexOf(commaChar);
            if (commaIndex > 0 && text.Substring(commaIndex + 1).Length > Decimals)
            {
                text = text.Substring(0, commaIndex + 1 + Decimals);
            }
            return text;
        };

        base.Converter = converter;
        base.OnParametersSet();
    }

}
