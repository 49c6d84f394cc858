/*
 * Holds the page the application shows and reports changes through a callback. Navigate records
 * the page and fires SelectedPageChanged with the page and optional parameters. Logging off resets
 * the page to Sell.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;

namespace Lorvomex.Detal.Common.UI.Services;

public class NavigationService : INavigationService
{
    private readonly ICurrentCompanyService currentCompanyService;
    public ApplicationPage SelectedPage { get; set; }
    public EventCallback<NavigationPageModel> SelectedPageChanged { get; set; }

    public NavigationService(ICurrentCompanyService currentCompanyService)
    {
        this.currentCompanyService = currentCompanyService;
        // The subscription is made here and never removed in the shown code.
        this.currentCompanyService.OnLoggedOff += CurrentCompanyService_OnLoggedOff;
    }

    private Task CurrentCompanyService_OnLoggedOff()
    {
        // Only the stored page changes. SelectedPageChanged is not raised for this reset.
        SelectedPage = ApplicationPage.Sell;
        return Task.CompletedTask;
    }

    public void Navigate(ApplicationPage page, Dictionary<string, object>? parameters = null)
    {
        SelectedPage = page;
        // The callback task is discarded, so Navigate returns before listeners finish, and their
        // exceptions are not seen here.
        _ = SelectedPageChanged.InvokeAsync(new(page, parameters));
    }
}
