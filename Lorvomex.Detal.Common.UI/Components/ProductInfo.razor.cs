using MediatR;
using Microsoft.AspNetCore.Components;

using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components
{
    public partial class ProductInfo
    {
        /// <summary>
        /// Supplied by the nearest ancestor that cascades a ProductDetailsViewModel, matched by
        /// type. It stays null when none is above this component, even though the type is not
        /// marked nullable.
        /// </summary>
        [CascadingParameter] public ProductDetailsViewModel ProductDetail { get; set; }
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

        #endregion
    }
}
