/*
 * Holds the admin login form's view model, created together with the component.
 */
using FluentValidation;
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.UI.ViewModels;

namespace Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;

public partial class AdminLogin
{
    private AdminLoginViewModel model = new();
}
