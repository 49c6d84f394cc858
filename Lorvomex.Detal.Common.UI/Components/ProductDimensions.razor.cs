using System.Collections.Generic;
using MediatR;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components;

public partial class ProductDimensions
{
    [CascadingParameter] public ProductDetailsViewModel ProductDetail { get; set; }
    public List<ProductDimensionsViewModel> ProductDimensionsList { get; set; }
    #region Injected
    // Serwis do obsługi wydruków paragonów (kolejkowanie)
    [Inject] IReceiptQueueService? ReceiptQueue { get; set; }
    // Obsługa wirtualnej klawiatury ekranowej
    [Inject] IOSKService? OSKService { get; set; }

    // Serwis do przechodzenia w formularzu z komponentu do komponentu i ich inicjalizacja
    [Inject] INavigationService? NavigationService { get; set; }
    // Serwis do wyświetlania animacji w formularzu podczas pracy z bazą danych
    [Inject] IWaiterService? WaiterService { get; set; }

    // Serwis służący do wyświetlenia okna z informacją dla operatora
    [Inject] IDialogMessageService? DialogMessageService { get; set; }

    // Klasa zajmująca się ogsługa żądań dostępu do danych z bazy danych z wykorzystaniem wzorca mediatora
    [Inject] IMediator? Mediator { get; set; }

    // Serwis do obsługi czytnika kodów kreskowych
    [Inject] IBarcodeScannerService? BarcodeScanner { get; set; }

    // Synkronizacja ryodzaju stylu interfejsu użytkownika
    [Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }

    /// <summary>
    /// Runs once per component instance before the first render. The rows below are built only once
    /// and do not change when cascaded parameters change later.
    /// </summary>
    protected override void OnInitialized()
    {
        // A new list is created on each initialization. The property is not a [Parameter], so a
        // parent cannot fill it through markup.
        ProductDimensionsList = new List<ProductDimensionsViewModel>();
        // No is set by hand, 1 to 4, in the order the rows are added. Value holds display text, so
        // "5,00" keeps its comma decimal separator.
        ProductDimensionsList.Add(new ProductDimensionsViewModel{
            No = 1,
            Name = "przelicznik opakowania zbiorczego",
            Value = "5,00"
        });

        ProductDimensionsList.Add(new ProductDimensionsViewModel{
            No = 2,
            Name = "jednostka opakowania zbiorczego",
            Value = "opk"
        });

        ProductDimensionsList.Add(new ProductDimensionsViewModel{
            No = 3,
            Name = "kolejność",
            Value = "Numeryczny standardowy"
        });

        ProductDimensionsList.Add(new ProductDimensionsViewModel{
            No = 4,
            Name = "4",
            Value = "sok 300 ml"
        });
    }
    #endregion
}
