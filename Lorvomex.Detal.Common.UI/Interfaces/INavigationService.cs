/*
 * Holds the selected application page and its change callback; Navigate switches to a page,
 * passing optional named parameters.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.UI.Models;

namespace Lorvomex.Detal.Common.UI.Interfaces;

public interface INavigationService
{
    ApplicationPage SelectedPage { get; set; }
    EventCallback<NavigationPageModel> SelectedPageChanged { get; set; }
    void Navigate(ApplicationPage page, Dictionary<string, object>? parameters = null);
}
