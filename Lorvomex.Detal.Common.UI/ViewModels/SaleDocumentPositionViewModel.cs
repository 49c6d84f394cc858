/*
 * Edits one receipt line by passing each property through to a ReceiptPosition domain object, so
 * every change lands directly on that object. It also adds UI-only state: a CSS id based on the
 * line number, a percent text, NewlyAdded and HasUniqueEan. Quantity can be changed by whole
 * steps, or read from a scale through a WaitForWeight dialog opened via IDialogMessageService. The
 * weight is then converted and rounded with the domain's WeightKgConverter and DecimalsNumber.
 */
using MudBlazor;

using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Shared.WellKnown;

using System.Threading;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.ViewModels;

public class SaleDocumentPositionViewModel
{
    private readonly IDialogMessageService dialogMessageService;

    /// <summary>
    /// Each wrapped property reads and writes this object, so two view models built on one
    /// ReceiptPosition share every change.
    /// </summary>
    public ReceiptPosition Domain { get; private set; }

    /// <summary>
    /// Every new view model starts as newly added; callers clear NewlyAdded themselves.
    /// </summary>
    public SaleDocumentPositionViewModel(ReceiptPosition domain, IDialogMessageService dialogMessageService)
    {
        Domain = domain;
        this.dialogMessageService = dialogMessageService;
        NewlyAdded = true;
    }

    public int No
    {
        get => Domain.No;
        set => Domain.No = value;
    }

    public string ProductCode
    {
        get => Domain.ProductCode;
        set => Domain.ProductCode = value;
    }

    public int ProductId
    {
        get => Domain.ProductId;
        set => Domain.ProductId = value;
    }

    public string ProductName
    {
        get => Domain.ProductName;
        set => Domain.ProductName = value;
    }

    /// <summary>
    /// True for both Service and Charge product types.
    /// </summary>
    public bool IsService => Domain.ProductType == LorvomexEnums.ProductType.Service || Domain.ProductType == LorvomexEnums.ProductType.Charge;
    public string EANCode
    {
        get => Domain.EANCode;
        set => Domain.EANCode = value;
    }

    public decimal Multiplier
    {
        get => Domain.Multiplier;
        set => Domain.Multiplier = value;
    }

    public decimal Quantity
    {
        get => Domain.Quantity;
        set => Domain.Quantity = value;
    }

    public string UnitOfMeasure
    {
        get => Domain.UnitOfMeasure;
        set => Domain.UnitOfMeasure = value;
    }

    public decimal Price
    {
        get => Domain.Price;
        set => Domain.Price = value;
    }

    public bool Discount
    {
        get => Domain.Discount;
        set => Domain.Discount = value;
    }

    public int DiscountValuePercent
    {
        get => Domain.DiscountValuePercent;
        // Goes through ChangeDiscount rather than assigning the value, so whatever that method
        // does with the new percentage applies here too.
        set => Domain.ChangeDiscount(value);
    }

    public decimal ValueGrossAfterDiscount
    {
        get => Domain.ValueGrossAfterDiscount;
        set => Domain.ValueGrossAfterDiscount = value;
    }

    public decimal DiscountValueGross
    {
        get => Domain.DiscountValueGross;
        set => Domain.DiscountValueGross = value;
    }

    public decimal ValueGross
    {
        get => Domain.ValueGross;
        set => Domain.ValueGross = value;
    }

    public int VatRate
    {
        get => Domain.VatRate;
        set => Domain.VatRate = value;
    }

    public string VatRateCode
    {
        get => Domain.VatRateCode;
        set => Domain.VatRateCode = value;
    }

    public decimal VatRateValue
    {
        get => Domain.VatRateValue;
        set => Domain.VatRateValue = value;
    }

    public string CssIdentifier => $"product-no-{No}";
    /// <summary>
    /// For example, 15 gives "15%".
    /// </summary>
    public string DiscountValuePercentText => $"{DiscountValuePercent}%";
    public bool NewlyAdded { get; set; }
    public bool HasUniqueEan { get; set; }

    public bool IsWeightPosition => Domain.IsWeightPosition;
    public decimal WeightKgConverter => Domain.WeightKgConverter;
    public int DecimalsNumber => Domain.DecimalsNumber;

    /// <summary>
    /// Subtracts one only while the quantity is above one. For example, 3 becomes 2 and 1 stays 1.
    /// </summary>
    public void DecrementQuantity()
    {
        if (Quantity > decimal.One)
        {
            Quantity--;
        }
          
    }

    /// <summary>
    /// Adds the given count with no upper limit.
    /// </summary>
    public void IncrementQuantity(int quantity)
    {
        Quantity += quantity;
    }

    /// <summary>
    /// The CancellationTokenSource is handed to the dialog under the key "CancellationTokenSource",
    /// so that string must match the dialog's parameter name. The dialog ignores backdrop clicks.
    /// </summary>
    public async Task ShowScaleDialog()
    {
        var cancellationTokenSource = new CancellationTokenSource();
        var dialog = dialogMessageService.ShowNotification<WaitForWeight>(null,
                                                                          new DialogParameters { { "CancellationTokenSource", cancellationTokenSource } },
                                                                          new DialogOptions()
                                                                          {
                                                                              BackdropClick = false,    // uniemożliwienie zamknięcia dialogu poprzez klikniecie w ekran
                                                                              NoHeader = true
                                                                          });
        var result = await dialog.Result;
        // The reading must come back as a decimal. For example, a reading of 0.4567 with converter
        // 1000 and zero decimals gives 456.7, which rounds to 457. A cancel leaves Quantity
        // unchanged.
        if (!result.Canceled)
            Quantity = Math.Round((decimal)result.Data * WeightKgConverter, DecimalsNumber);
        


    }

}
