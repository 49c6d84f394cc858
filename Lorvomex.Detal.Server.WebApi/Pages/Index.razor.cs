/*
 * Gives the Index component a DefaultDialogService property that Blazor fills through dependency
 * injection.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi.Pages;

public partial class Index
{
    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; }
}
