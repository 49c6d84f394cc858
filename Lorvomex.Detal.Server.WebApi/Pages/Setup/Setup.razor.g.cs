#pragma warning disable 1591
namespace Lorvomex.Detal.Server.WebApi.Pages.Setup
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Microsoft.AspNetCore.Components;
    using Microsoft.AspNetCore.Components.Rendering;
    using Microsoft.AspNetCore.Components.Server.ProtectedBrowserStorage;
    using Microsoft.AspNetCore.Components.Web;
    using Microsoft.AspNetCore.Http;
    using MediatR;
    using MudBlazor;
    using Lorvomex.Detal.Server.Infrastructure.Services;
    using System.Text.Encodings.Web;
    using System.Text.Json;
    using System.Text.Json.Serialization;
    using Lorvomex.Detal.Server.WebApi.Pages.Initialize;
    using Lorvomex.Detal.Server.WebApi.Pages.Initialize.Models;
    using static Lorvomex.Detal.Server.WebApi.Pages.Initialize.InitializeCommon;
    using static Lorvomex.Detal.Server.WebApi.Pages.Initialize.InitializeCommon.CommonInitOptions;

    [Microsoft.AspNetCore.Components.RouteAttribute("/Setup")]
    [Microsoft.AspNetCore.Components.RouteAttribute("/Setup/{Error:int}")]
    public class Setup : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            builder.OpenComponent<MudGrid>(0);
            builder.AddComponentParameter(1, "Justify", Justify.Center);
            builder.AddAttribute(2, "ChildContent", (RenderFragment)(grid =>
            {
                grid.OpenComponent<MudItem>(3);
                grid.AddComponentParameter(4, "xs", 12);
                grid.AddAttribute(5, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(6);
                    item.AddComponentParameter(7, "Row", true);
                    item.AddComponentParameter(8, "Justify", (Justify?)Justify.Center);
                    item.AddAttribute(9, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<MudButton>(10);
                        stack.AddComponentParameter(11, "Variant", Variant.Filled);
                        stack.AddComponentParameter(12, "Color", PagesInfo[SetupPage.DataBase].Color);
                        stack.AddComponentParameter(13, "Disabled", PagesInfo[SetupPage.DataBase].IsDisabled);
                        stack.AddComponentParameter(14, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPage(SetupPage.DataBase)));
                        stack.AddAttribute(15, "ChildContent", (RenderFragment)(text => text.AddContent(16, "Baza danych")));
                        stack.CloseComponent();
                        stack.AddMarkupContent(17, "\r\n\t\t\t");

                        stack.OpenComponent<MudButton>(18);
                        stack.AddComponentParameter(19, "Variant", Variant.Filled);
                        stack.AddComponentParameter(20, "Color", PagesInfo[SetupPage.SystemInformation].Color);
                        stack.AddComponentParameter(21, "Disabled", PagesInfo[SetupPage.SystemInformation].IsDisabled);
                        stack.AddComponentParameter(22, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPage(SetupPage.SystemInformation)));
                        stack.AddAttribute(23, "ChildContent", (RenderFragment)(text => text.AddContent(24, "Dane klienta")));
                        stack.CloseComponent();
                        stack.AddMarkupContent(25, "\r\n\t\t\t");

                        stack.OpenComponent<MudButton>(26);
                        stack.AddComponentParameter(27, "Variant", Variant.Filled);
                        stack.AddComponentParameter(28, "Color", PagesInfo[SetupPage.Installation].Color);
                        stack.AddComponentParameter(29, "Disabled", PagesInfo[SetupPage.Installation].IsDisabled);
                        stack.AddComponentParameter(30, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectPage(SetupPage.Installation)));
                        stack.AddAttribute(31, "ChildContent", (RenderFragment)(text => text.AddContent(32, "Instalacja")));
                        stack.CloseComponent();
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
                grid.AddMarkupContent(33, "\r\n\t");

                grid.OpenComponent<MudItem>(34);
                grid.AddComponentParameter(35, "xs", 6);
                grid.AddAttribute(36, "ChildContent", (RenderFragment)(item =>
                {
                    item.OpenComponent<MudStack>(37);
                    item.AddAttribute(38, "ChildContent", (RenderFragment)(stack =>
                    {
                        stack.OpenComponent<CascadingValue<SetupModel>>(39);
                        stack.AddComponentParameter(40, "Value", Model);
                        stack.AddComponentParameter(41, "ChildContent", (RenderFragment)(page =>
                        {
                            if (SelectedPage == SetupPage.DataBase)
                            {
                                page.OpenComponent<SetupDb>(42);
                                page.AddComponentReferenceCapture(43, value => PagesInfo[SetupPage.DataBase].Component = (SetupDb)value);
                                page.CloseComponent();
                            }
                            else if (SelectedPage == SetupPage.SystemInformation)
                            {
                                page.OpenComponent<SetupSystemInformation>(44);
                                page.AddComponentReferenceCapture(45, value => PagesInfo[SetupPage.SystemInformation].Component = (SetupSystemInformation)value);
                                page.CloseComponent();
                            }
                            else if (SelectedPage == SetupPage.Installation)
                            {
                                page.OpenComponent<SetupUpdateDb>(46);
                                page.AddComponentParameter(47, "OnUpdateFinish", EventCallback.Factory.Create<bool>(this, (Action<bool>)OnUpdateFinish));
                                page.AddComponentReferenceCapture(48, value => PagesInfo[SetupPage.Installation].Component = (SetupUpdateDb)value);
                                page.CloseComponent();
                            }
                        }));
                        stack.CloseComponent();

                        if (!IsUpdating)
                        {
                            if (IsProcessing)
                            {
                                stack.OpenComponent<MudButton>(49);
                                stack.AddComponentParameter(50, "Variant", Variant.Text);
                                stack.AddComponentParameter(51, "Color", Color.Primary);
                                stack.AddComponentParameter(52, "Class", "ml-auto");
                                stack.AddComponentParameter(53, "Disabled", true);
                                stack.AddAttribute(54, "ChildContent", (RenderFragment)(button =>
                                {
                                    button.OpenComponent<MudProgressCircular>(55);
                                    button.AddComponentParameter(56, "Class", "ms-n1");
                                    button.AddComponentParameter(57, "Size", Size.Small);
                                    button.AddComponentParameter(58, "Indeterminate", true);
                                    button.CloseComponent();
                                    button.AddMarkupContent(59, "\r\n\t\t\t\t\t\t");
                                    button.OpenComponent<MudText>(60);
                                    button.AddComponentParameter(61, "Class", "ms-2");
                                    button.AddAttribute(62, "ChildContent", (RenderFragment)(text => text.AddContent(63, "Dalej")));
                                    button.CloseComponent();
                                }));
                                stack.CloseComponent();
                            }
                            else
                            {
                                stack.OpenComponent<MudButton>(64);
                                stack.AddComponentParameter(65, "Variant", Variant.Text);
                                stack.AddComponentParameter(66, "Color", Color.Primary);
                                stack.AddComponentParameter(67, "Class", "ml-auto");
                                stack.AddComponentParameter(68, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, () => Next()));
                                stack.AddAttribute(69, "ChildContent", (RenderFragment)(text => text.AddContent(70, "Dalej")));
                                stack.CloseComponent();
                            }
                        }
                        else
                        {
                            stack.OpenComponent<MudButton>(71);
                            stack.AddComponentParameter(72, "Variant", Variant.Text);
                            stack.AddComponentParameter(73, "Color", Color.Primary);
                            stack.AddComponentParameter(74, "Class", "ml-auto");
                            stack.AddComponentParameter(75, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, (Action)Finish));
                            stack.AddComponentParameter(76, "Disabled", !IsSucceeded);
                            stack.AddAttribute(77, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(78, "Zakończ")));
                            stack.CloseComponent();
                        }
                    }));
                    item.CloseComponent();
                }));
                grid.CloseComponent();
            }));
            builder.CloseComponent();
        }

        #pragma warning disable 1998
        protected override async global::System.Threading.Tasks.Task OnInitializedAsync() {
            if (Error.HasValue)
            {
                var message = HttpContextAccessor.HttpContext.Session.Get("messages");
                var messageString = message == null ? "[]" : System.Text.Encoding.UTF8.GetString(message);
                var list = System.Text.Json.JsonSerializer.Deserialize<System.Collections.Generic.List<string>>(messageString);
                await DialogService.ShowAsync<SetupError>($"Błąd {Error}", new DialogParameters {
                    { "Error", Error.Value },
                    { "Messages", list } },
                    new DialogOptions {
                        CloseOnEscapeKey = false,
                        CloseButton = false,
                        BackdropClick = false,
                        MaxWidth = MaxWidth.Medium,
                        FullWidth = true } );
            }
            else
            {
                var isDbUpgraded = ApiGuard.TryIsDbUpgraded();
                if (isDbUpgraded) NavigationManager.NavigateTo("/Setup/Admin", true);
            }

            PagesInfo[SetupPage.DataBase].IsSelected = true;
            PagesInfo[SetupPage.DataBase].WasVisited = true;
            PagesInfo[SetupPage.DataBase].IsDisabled = false;
        }
        #pragma warning restore 1998
        private Task SelectPage(SetupPage page) {
            SelectedPage = page;
            PagesInfo[SelectedPage].WasVisited = true;
            PagesInfo[SelectedPage].IsDisabled = false;
            foreach (var pair in PagesInfo) {
                pair.Value.IsSelected = pair.Key == SelectedPage;
            }

            return Task.CompletedTask;
        }

        private async Task Next() {
            IsProcessing = true;
            await Task.Delay(1);
            var result = await PagesInfo[SelectedPage].Component!.OnNextClick();

            if (!result) {
                IsProcessing = false;
                return;
            }

            await SelectPage(SelectedPage + 1);
            
            if (SelectedPage != SetupPage.Installation) {
                IsProcessing = false;
                return;
            }

            IsUpdating = true;
            foreach (var pair in PagesInfo.Where(x => x.Key < FINAL_PAGE)) {
                pair.Value.WasVisited = true;
                pair.Value.IsDisabled = true;
            }

            IsProcessing = false;
        }

        private void Finish() {
            HttpContextAccessor.HttpContext.Session.Clear();
            NavigationManager.NavigateTo("/Setup/Admin", true);
        }

        private void OnUpdateFinish(bool isSucceeded) {
            IsSucceeded = isSucceeded;
        }

        private SetupPage SelectedPage;

        private const SetupPage FINAL_PAGE = SetupPage.Installation;

        private readonly SetupModel Model = new SetupModel();

        private Dictionary<SetupPage, PageInfo> PagesInfo = new Dictionary<SetupPage, PageInfo>
        {
            { SetupPage.DataBase, new PageInfo() },
            { SetupPage.SystemInformation, new PageInfo() },
            { SetupPage.Installation, new PageInfo() }
        };

        private bool IsUpdating;
        private bool IsProcessing;
        private bool IsSucceeded;

#nullable enable
        private class PageInfo
        {
            public bool IsDisabled { get; set; } = true;
            public bool IsSelected { get; set; } = false;
            public bool WasVisited { get; set; } = false;
            public ISetupComponent? Component { get; set; } = null;
            public Color Color => IsSelected ? Color.Primary : WasVisited ? Color.Tertiary : Color.Default; // Selected or Completed
        }
#nullable restore
        
        private enum SetupPage
        {
            DataBase,
            SystemInformation,
            Installation
        }

       [Parameter] public int? Error { get; set; }

        /// <summary>
        /// Gets the <see cref="IDialogService"/> instance used for dialog interactions in the Blazor application.
        /// </summary>
        [Inject] protected IDialogService DialogService { get; private set; } = null!;

        /// <summary>
        /// Gets the <see cref="MudBlazor.ISnackbar"/> instance used for displaying notifications in the Blazor application.
        /// </summary>
        [Inject] protected ISnackbar Snackbar { get; private set; } = null!;

        /// <summary>
        /// Gets the <see cref="IDetalApiGuard"/> used to check the state of the database.
        /// </summary>
        [Inject] protected IDetalApiGuard ApiGuard { get; private set; } = null!;

        /// <summary>
        /// Gets the <see cref="NavigationManager"/> used for navigating within the application.
        /// </summary>
        [Inject] protected NavigationManager NavigationManager { get; private set; } = null!;

        /// <summary>
        /// Protects session storage and is used to securely store and retrieve data during the user's session in a Blazor application.
        /// </summary>
        [Inject] protected ProtectedSessionStorage ProtectedSessionStorage { get; private set; } = null!;

        /// <summary>
        /// Gets the HTTP context accessor for accessing HTTP context information within the Detal API.
        /// </summary>
        [Inject] protected IHttpContextAccessor HttpContextAccessor { get; private set; } = null!;

        /// <summary>
        /// Gets the <see cref="IMediator"/>.
        /// </summary>
        [Inject] protected IMediator Mediator { get; private set; } = null!;
        [Inject] private global::Lorvomex.Detal.Server.WebApi.BlazorServices.DefaultDialogService DefaultDialogService { get; set; } = null!;
    }
}
#pragma warning restore 1591
