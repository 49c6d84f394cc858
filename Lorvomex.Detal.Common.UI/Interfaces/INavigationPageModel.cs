/*
 * Holds two plain data types: one pairs an ApplicationPage with string-keyed parameters for
 * navigating to a page, the other carries settings for an extra action on a shown keyboard.
 */
using System.Collections.Generic;
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Common.UI.Models;

namespace Lorvomex.Detal.Common.UI.Interfaces;



public class NavigationPageModel
{
    public ApplicationPage ApplicationPage { get; set; }
    public Dictionary<string, object> Parameters { get; set; }
    public NavigationPageModel(ApplicationPage applicationPage, Dictionary<string, object> parameters)
    {
        ApplicationPage = applicationPage;
        Parameters = parameters;
    }
    /// <summary>
    /// Parameters stays null with this constructor, so readers must handle a missing dictionary.
    /// </summary>
    public NavigationPageModel(ApplicationPage applicationPage)
    {
        ApplicationPage = applicationPage;
    }

}

public class KeyboardShowingOptions
{
    public bool ShowAdditionAction { get; set; }
    public string AdditionalActionText { get; set; }
    public string AdditionalActionIcon { get; set; }
    public EventCallback AdditionalActionClick { get; set; }
}
