/*
 * Binds a non-nullable decimal through a string-typed MudBlazor numeric field, clamping to the
 * field's Min and Max text both on read and on write. The first render swaps in a ValueChanged
 * handler that reports each text change as DecimalValueChanged. OnParametersSet installs a
 * converter that maps empty text to "0", trims typed input and returns Min or Max verbatim when
 * the parsed value falls outside them.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using MudBlazor;
using System;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Components.Inputs;
public class MudNumericFieldExt:MudBlazor.MudNumericField<string>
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

    [Parameter]
    public int Decimals { get; set; } = 2;

	[Parameter]
	public decimal DecimalValue
	{
		get
		{
			// An unparsable Value leaves result at 0, so the getter returns 0. Value "150" with
			// Max "100" yields 100.
			if (decimal.TryParse(Value, out decimal result))
			{
				if (decimal.TryParse(Min, out decimal min) && (result < min))
				{
					result = min;
				}

				if (decimal.TryParse(Max, out decimal max) && (result > max))
				{
					result = max;
				}
			}

			if(!decimal.TryParse(result.ToString().TrimEnd(','), out decimal decimalResult))
            {
				return 0;
            }
			return Math.Round(decimalResult, Decimals, MidpointRounding.ToZero);
		}
		set
		{
			decimal val = value;
			// While the text ends with "," or ",0", every incoming value is ignored, whatever it
			// is, so the user's unfinished decimal is not overwritten.
			if (Value != null && (Value.EndsWith(",") || Value.EndsWith(",0")))
			{
				return;
			}
			if(decimal.TryParse(Min, out decimal min) && (val < min))
			{
				val = min;
			}

			if (decimal.TryParse(Max, out decimal max) && (val > max))
			{
				val = max;
			}

			Value = val.ToString();
		}
	}

	[Parameter]
	public EventCallback<decimal> DecimalValueChanged { get; set; }

	protected override void OnAfterRender(bool firstRender)
	{
		if (firstRender)
		{
			base.ValueChanged = EventCallback.Factory.Create<string>(this, onValueChanged);
		}
		base.OnAfterRender(firstRender);
	}

	private async Task onValueChanged(string val)
    {
		await DecimalValueChanged.InvokeAsync(DecimalValue);
	}

	protected override void OnParametersSet()
	{
		HideSpinButtons = true;
		Underline = false;

		var converter = new Converter<string>();

		converter.GetFunc = text =>
		{
			return !string.IsNullOrEmpty(text) ? text : "0";
		};

		converter.SetFunc = text =>
		{
			if (string.IsNullOrEmpty(text) || text == "0")
            {
				return "0";
            }
			char comaChar = ',' ;
			decimal val;

			if (text.StartsWith('0') && (text.Length >=2) && (text[1] != comaChar))
			{
				text = text.Remove(0, 1);
			}

			if (text.IndexOf(comaChar) != text.LastIndexOf(comaChar))
			{
				text = text.Remove(text.LastIndexOf(comaChar), 1);
			}
			
			// Removes just one trailing character per call, so "1,234" becomes "1,23" with
			// Decimals 2, while "1,2345" only becomes "1,234".
			if (text.IndexOf(comaChar) > 0 && (text.Substring(text.IndexOf(comaChar) + 1).Length > Decimals))
			{
				text = text.Substring(0, text.Length - 1);
			}
			// Out-of-range text is replaced by the Min or Max string itself, so "120" with Max
			// "99" becomes "99".
			if (decimal.TryParse(text, out val))
			{
				if (decimal.TryParse(Min, out decimal min) && (val < min))
				{
					return Min;
				}

				if (decimal.TryParse(Max, out decimal max) && (val > max))
				{
					return Max;
				}
			}

			return text;
		};

		base.Converter = converter;

		base.OnParametersSet();
	}
}
