/*
 * Gives the _Imports partial class a DefaultDialogService property that Blazor fills through
 * dependency injection.
 */
using Microsoft.AspNetCore.Components;
using Lorvomex.Detal.Server.WebApi.BlazorServices;

namespace Lorvomex.Detal.Server.WebApi;

public partial class _Imports
{
    [Inject]
    private DefaultDialogService DefaultDialogService { get; set; }
}
