/*
 * Renders a notifications page as a Blazor component built directly with RenderTreeBuilder instead
 * of Razor markup. OnInitializedAsync fills NotificationsList with view models created in memory
 * while isLoading is true. BuildRenderTree reads those two members: it shows a centred spinner
 * until the list exists and loading has ended, then shows a page title and a list that passes each
 * view model to a NotificationPosition component.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.ViewModels;
using MediatR;
using Microsoft.AspNetCore.Components.Web;
using System.Collections.Generic;
using System;
using System.Threading.Tasks;
using Lorvomex.Detal.Common.UI.Components.Collections;

namespace Lorvomex.Detal.Common.UI.Pages;

public class Notifications : ComponentBase
{
    [Inject]
    private IReceiptQueueService ReceiptQueue { get; set; } = default!;

    [Inject]
    private IOSKService OSKService { get; set; } = default!;

    [Inject]
    private INavigationService NavigationService { get; set; } = default!;

    [Inject]
    private IWaiterService WaiterService { get; set; } = default!;

    [Inject]
    private IDialogMessageService DialogMessageService { get; set; } = default!;

    [Inject]
    private IMediator Mediator { get; set; } = default!;

    [Inject]
    private IBarcodeScannerService BarcodeScanner { get; set; } = default!;

    [Inject]
    private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;

    /// <summary>
    /// Starts true so that any render before initialization finishes shows the spinner instead of
    /// reading a list that is only partly built.
    /// </summary>
    private bool isLoading = true;

    /// <summary>
    /// Stays null until OnInitializedAsync assigns it, and BuildRenderTree treats null the same as
    /// still loading.
    /// </summary>
    public List<NotificationPositionViewModel>? NotificationsList { get; set; }

    protected override async Task OnInitializedAsync()
    {
        try
        {
            this.isLoading = true;

            NotificationsList = new List<NotificationPositionViewModel>();

            // The bound uses <=, so the loop runs 21 times (i = 0 through 20) and adds three
            // entries per pass. That gives 63 items that repeat the pattern error, warning,
            // information.
            for (int i = 0; i <= 20; i++) { 
                var notificationVM = new NotificationPositionViewModel();
                notificationVM.Title = "Błąd serwera";
                notificationVM.Description = "Opis błędu serwera";
                notificationVM.Type = NotificationType.Error;
                // DateTime.Now is read for each item, so entries carry local times that differ
                // only by the time it takes to build the list.
                notificationVM.NotificationDate = DateTime.Now;

                NotificationsList.Add(notificationVM);

                var notificationVM2 = new NotificationPositionViewModel();
                notificationVM2.Title = "Aktualizacja systemu";
                notificationVM2.Description = "Opis błędu aktualizacji, najważniejsze zmiany. Co zostało zaktualizowane";
                notificationVM2.Type = NotificationType.Warning;
                notificationVM2.NotificationDate = DateTime.Now;

                NotificationsList.Add(notificationVM2);

                var notificationVM3 = new NotificationPositionViewModel();
                notificationVM3.Title = "Aktualizacja oprogramowania w nocy 23-24 listopada";
                notificationVM3.Description = "Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat.Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur.Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum. Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.Ut enim ad minim veniam.Lorem ipsum dolor sit amet, consectetur adipiscing elit, sed do eiusmod tempor incididunt ut labore et dolore magna aliqua.Ut enim ad minim veniam, quis nostrud exercitation ullamco laboris nisi ut aliquip ex ea commodo consequat. Duis aute irure dolor in reprehenderit in voluptate velit esse cillum dolore eu fugiat nulla pariatur.Excepteur sint occaecat cupidatat non proident, sunt in culpa qui officia deserunt mollit anim id est laborum.";
                notificationVM3.Type = NotificationType.Information;
                notificationVM3.NotificationDate = DateTime.Now;

                NotificationsList.Add(notificationVM3);
            }


            // Awaiting an unfinished task lets Blazor render once while isLoading is still true.
            // Without it the method would finish synchronously, and the spinner would never appear
            // before the list.
            await Task.Delay(100);
        }
        finally
        {
            // The finally block clears the flag even if list building throws, so a later render is
            // not left on the spinner. The exception still propagates to the framework.
            this.isLoading = false;
        }
    }

    /// <summary>
    /// Sequence numbers are literal constants that are unique in the source. This lets Blazor's
    /// diff match frames between renders, so they must stay fixed rather than be computed.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");

        // Both conditions are checked because the list is assigned before loading ends. While the
        // flag is set, a non-null list is not shown yet.
        if (NotificationsList == null || isLoading)
        {
            builder.OpenComponent<MudProgressCircular>(1);
            builder.AddAttribute(2, "Class", "progress-center");
            builder.AddAttribute(3, "Size", Size.Large);
            builder.AddAttribute(4, "Color", Color.Primary);
            builder.AddAttribute(5, "Indeterminate", true);
            builder.CloseComponent();
        }
        else
        {
            // The title item wraps a MudText in an h5 style, each nested through a ChildContent
            // RenderFragment lambda.
            builder.OpenComponent<MudItem>(6);
            builder.AddAttribute(7, "Class", "pageTitle");
            builder.AddAttribute(8, "ChildContent", (RenderFragment)(titleBuilder =>
            {
                titleBuilder.OpenComponent<MudText>(9);
                titleBuilder.AddAttribute(10, "Typo", Typo.h5);
                titleBuilder.AddAttribute(11, "ChildContent", (RenderFragment)(textBuilder =>
                {
                    textBuilder.AddContent(12, "Powiadomienia");
                }));
                titleBuilder.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<MudItem>(13);
            builder.AddAttribute(14, "Class", "notificationList");
            builder.AddAttribute(15, "ChildContent", (RenderFragment)(listBuilder =>
            {
                listBuilder.OpenComponent<MudItem>(16);
                listBuilder.AddAttribute(17, "Class", "productList notiList");
                listBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(itemsBuilder =>
                {
                    itemsBuilder.OpenComponent<MudVirtualize<NotificationPositionViewModel>>(19);
                    itemsBuilder.AddAttribute(20, "Items", NotificationsList);
                    // The cast gives a function from an item to a fragment. MudVirtualize calls it
                    // for each entry of Items, and each entry becomes the Model of one
                    // NotificationPosition.
                    itemsBuilder.AddAttribute(21, "ChildContent", (RenderFragment<NotificationPositionViewModel>)(item => itemBuilder =>
                    {
                        itemBuilder.OpenComponent<NotificationPosition>(22);
                        itemBuilder.AddAttribute(23, "Model", item);
                        itemBuilder.CloseComponent();
                    }));
                    itemsBuilder.CloseComponent();
                }));
                listBuilder.CloseComponent();
            }));
            builder.CloseComponent();
        }

        // Closes the div opened at the start. Both branches above close every component they open,
        // so the tree stays balanced whichever branch runs.
        builder.CloseElement();
    }
}
