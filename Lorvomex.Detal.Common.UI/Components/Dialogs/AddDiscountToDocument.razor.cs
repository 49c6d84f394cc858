using MediatR;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.Utilty;

namespace Lorvomex.Detal.Common.UI.Components.Dialogs;
public partial class AddDiscountToDocument : ComponentBase
{
#pragma warning disable 1591
    /// <summary>
    /// Obiekt dialogu, domyślnie podany. Wymagany aby zwacił odpowiedź do dialogu, który go wywołał
    /// </summary>
    [CascadingParameter] public MudDialogInstance MudDialog { get; set; }

    /// <summary>
    /// Wartości brutto z wszystkich pozycji zawartych na paragonie,  który tworzony jest w ucie
    /// </summary>
    [Parameter] public IEnumerable<PositionModel> Values { get; set; }

	/// <summary>
	/// Podstawowa wartość rabatu przypisana do klienta
	/// </summary>
	[Parameter] public int? ContractorDiscount { get; set;}

    /// <summary>
    /// Wartość polu tekstowego wyświetlającego wybrany procent rabatu
    /// </summary>
    protected string DiscountValuePercentText =>  $"{discountPercent}%";

    /// <summary>
    /// Wartość procentowa rabatu
    /// </summary>
    private decimal discountPercent;

    /// <summary>
    /// Recalculated from Values on every read, so Values must not be null.
    /// </summary>
    protected decimal ValueGross
    {
        get => Values.Sum(x => x.Value);
    }

    protected decimal DiscountValue { get; set; }

    protected decimal ValueGrossAfterDiscount
    {
        
        // Example: 100.00 gross with a 10.00 discount gives 90.00.
        get => ValueGross - DiscountValue;
        
    }

    private bool isLoading;

    private void ChangeDiscountValuePercent(string val)
    {
        // TryParse leaves 0 on failure, so text that cannot be parsed means no discount. The "%"
        // is removed first so that "15%" parses.
        int.TryParse(val.Replace("%", ""), out var value);
        // Clamped to the range 0..99: "150" becomes 99 and "-5" becomes 0.
        int discountValuePercentInt = (value >= 0) ? ((value <= 99) ? value : 99) : 0;
        discountPercent = Convert.ToDecimal(discountValuePercentInt);

        OnAfterDiscountChanged();
    }

    /// <summary>
    /// Preset values are used as given, without the 0..99 clamp.
    /// </summary>
    private void ButtonChanged(Server.Shared.Abstractions.EnumInfo<DiscountPercentage> discount)
    {
        discountPercent = Convert.ToDecimal(discount.Value);

        OnAfterDiscountChanged();
    }

    private async Task Submit()
    {
        // Asks only when the contractor has a non-zero discount and zero is selected. A cancelled
        // question returns the contractor's discount; otherwise zero is returned.
        if(ContractorDiscount != null && ContractorDiscount != 0 && discountPercent == 0)
        {
            var dialogResult = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, $"Kontrahent posiada rabat {ContractorDiscount}% Czy chcesz wyzerować rabat?", "Potwierdź zmianę rabatu", "Wyzeruj rabat", "Zastosuj rabat kontrahenta");
            
            if(dialogResult.Canceled)
            {
                MudDialog.Close(DialogResult.Ok(Convert.ToInt32(ContractorDiscount)));
            }
            else
            {
                MudDialog.Close(DialogResult.Ok(Convert.ToInt32(discountPercent)));
            }
        }
        else
        {
            MudDialog.Close(DialogResult.Ok(Convert.ToInt32(discountPercent)));
        }
    }

    /// <summary>
    /// Each position's discount is rounded on its own before summing, so the total can differ
    /// slightly from ValueGross times the percent.
    /// </summary>
    private void OnAfterDiscountChanged()
    {
        DiscountValue = 0;

        foreach (var position in Values)
        {
            decimal discountToAdd;

            // For NP positions the discount follows a rounded per-unit share. For example, a 1.00
            // discount over 3 units becomes the rounded 1.00/3 times 3, not 1.00. A zero quantity
            // gives no discount, which also avoids dividing by zero.
            if (!string.IsNullOrEmpty(position.VatRateCode) && position.VatRateCode.Equals("NP"))
            {
                var positionDiscount = Calculator.RoundValue(position.Value * (discountPercent/100));
                if (position.Quantity != 0)
                {
                    discountToAdd = Calculator.RoundValue(Calculator.RoundValue(positionDiscount / position.Quantity) * position.Quantity);
                }
                else
                {
                    discountToAdd = 0;
                }
                
            }
            else
            {
                var positionDiscount = Calculator.RoundValue(position.Value * (discountPercent / 100));
                // When the discount would equal the whole position value, the position keeps part
                // of it. Example: ValueGross 50.00 gives floor(49.99 / 50.00 * 100) = 99, so 99%
                // is applied. A zero total gives 0%.
                if(positionDiscount == position.Value)
                {
                    decimal proportion = ValueGross == 0 ? 0 : (int)Math.Floor((ValueGross - 0.01M) / ValueGross * 100);
                    discountToAdd = Calculator.RoundValue(position.Value * (proportion / 100));
                }
                else
                {
                    discountToAdd = positionDiscount;
                }

            }

            DiscountValue += discountToAdd;
        }
    }

	/// <summary>
	/// Struktura na przechowywanie informacji o wartościach jakie figuruja na dokumencie
	/// </summary>
	public record PositionModel(decimal Value, decimal Quantity, string VatRateCode);
#pragma warning restore 1591

	#region DI
	/// <summary>
	/// Serwis do ustawiania paragonu uta (nie polecamy używac WaiterService jeśli w komponencie istnieje wstrzykniety ReceiptQueue)
	/// </summary>
	[Inject] private IReceiptQueueService ReceiptQueue { get; set; }

	/// <summary>
	/// Serwis do tworzenia dialogu OSK do wpisywania znaków
	/// </summary>
	[Inject] private IOSKService OSKService { get; set; }

	/// <summary>
	/// Jak sama nazwa mowi nawigacja, jej zastosowanie zalecamy tylko w specjalnych sytuacjach !!
	/// </summary>
	[Inject] private INavigationService NavigationService { get; set; }

	/// <summary>
	/// Serwis kelnera ustawiajacy paragon uta. Zalecamy używać ReceiptQueue
	/// </summary>
	[Inject] private IWaiterService WaiterService { get; set; }

	[Inject] private IDialogMessageService DialogMessageService { get; set; }

	[Inject] private IMediator Mediator { get; set; }

	[Inject] private IBarcodeScannerService BarcodeScanner { get; set; }

	[Inject] private IWebApplicationStyleSupplier StyleSupplier { get; set; }
    #endregion

}
