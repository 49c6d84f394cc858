/*
 * Renders the root login screen and signs the user in to a chosen company. On initialization it
 * loads the stored companies through MediatR, preselects the one saved as last logged in, and
 * subscribes to barcode scans. Choosing a company, and each login attempt, runs
 * RetrieveSystemInformation, which copies the server's configuration into the shared
 * ICurrentCompanyService or resets it to defaults. The password form and a scanned card both pass
 * a login command to PerformLoginAsync. That method sets the company identity, runs the command,
 * and then either navigates to the main page or clears the identity again. The markup is built by
 * hand in BuildRenderTree and its helper builders.
 */
using zaltelin.Scale;
using MediatR;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Features.Auth.Commands;
using Lorvomex.Detal.Common.Application.Features.Common.Queries;
using Lorvomex.Detal.Common.Application.Features.Companies.Queries;
using Lorvomex.Detal.Common.Application.Features.Settings.Commands;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.WellKnown;
using AdditionalPaymentMethod = Lorvomex.Detal.Common.Application.Models.AdditionalPaymentMethod;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Application.Features;


namespace Lorvomex.Detal.Common.UI.Layouts
{
	[Route("/")]
	public class LoginLayout : ComponentBase, IDisposable
	{
		[Inject]
		public NavigationManager NavigationManager { get; set; }

		[Inject]
		public ICurrentCompanyService CurrentCompanyService { get; set; }

		[Inject]
		public ILogger<LoginLayout> Logger { get; set; }

		[Inject]
		public ICacheService CacheService { get; set; }

		[Inject]
		private IReceiptQueueService ReceiptQueue { get; set; }

		[Inject]
		private IOSKService OSKService { get; set; }

		[Inject]
		private INavigationService NavigationService { get; set; }

		[Inject]
		private IWaiterService WaiterService { get; set; }

		[Inject]
		private IDialogMessageService DialogMessageService { get; set; }

		[Inject]
		private IMediator Mediator { get; set; }

		[Inject]
		private IBarcodeScannerService BarcodeScanner { get; set; }

		[Inject]
		private IWebApplicationStyleSupplier StyleSupplier { get; set; }


		/// <summary>
		/// Starts true, so the first render shows only the spinner. OnInitializedAsync clears it in
		/// a finally block, so the form appears even if loading the companies throws.
		/// </summary>
		private bool isLoading = true;

		/// <summary>
		/// Null until the user picks a company or the last-logged one is found. PerformLoginAsync
		/// refuses to log in while it is null.
		/// </summary>
		private CompanyDataModel SelectedCompany;

		private string Login { get; set; }

		private string Password { get; set; }

		/// <summary>
		/// Rebuilt on each initialization. It stays empty when the company query fails, which
		/// leaves the picker with no items.
		/// </summary>
		public List<CompanyDataModel> CompaniesList { get; set; }

		/// <summary>
		/// Guards Dispose so the barcode handler is removed only once.
		/// </summary>
		private bool disposedValue;

		/// <summary>
		/// Captured while the render tree is built. It stays null while only the spinner is
		/// rendered, hence the null-conditional call in OnAfterRenderAsync.
		/// </summary>
		private Footer footer;

		protected override Task OnAfterRenderAsync(bool firstRender)
		{
			// Refreshes the footer after every render, not just the first one.
			footer?.RefreshMe();
			return base.OnAfterRenderAsync(firstRender);
		}

		protected override async Task OnInitializedAsync()
		{
			try
			{
				isLoading = true;

				var organisation = await Mediator.Send(new RetrieveAllCompaniesQuery());
				// A failed query only shows a message. The method carries on with an empty list so
				// the screen still renders.
				if (!organisation.IsSuccess)
				{
					await DialogMessageService.Message("Nie udało się pobrać listy firm. Lokalna baza danych mogła zostać uszkodzona.");
				}

				CompaniesList = new List<CompanyDataModel>();
				var index = 0;

				if (organisation.IsSuccess)
				foreach (var item in organisation.Data.Companies)
				{
					// No is a zero-based running position in the query's order, so three companies
					// get 0, 1 and 2.
					var company = new CompanyDataModel()
					{
						Id = item.Id,
						No = index++,
						Name = item.Name,
						Address = item.APIAddress,
						Login = item.DefaultLogin,
						WorkstationId = item.WorkstationId
					};

					CompaniesList.Add(company);
				}

				// The last logged company is stored as an integer setting. If that id no longer
				// matches any company, FirstOrDefault yields null and the selection is cleared
				// instead of failing.
				var lastLoggedResult = await Mediator.Send(new RetrieveSettingByGuidQuery() { Guid = ClientSetting.COMPANY_LAST_LOGGED });

				if (lastLoggedResult.IsSuccess && lastLoggedResult.Data != null)
				{
					await SelectedCompanyChanged(CompaniesList.FirstOrDefault(x => x.Id == lastLoggedResult.Data.ValueInt));
				}

				// Reached only if nothing above threw. Dispose removes this same handler.
				BarcodeScanner.NewBarcodeScanned += CardScannedAsync;

				await base.OnInitializedAsync();
			}
			finally
			{
				isLoading = false;
			}
		}

		private async Task ExitAsync()
		{
			// Only a dialog that was not canceled ends the whole process, with exit code 0.
			DialogResult result = await DialogMessageService.ShowQuestionDialog(CustomizableDialogType.Information, "Czy na pewno chcesz zamknąć aplikację?", "Zamykanie aplikacji", "Tak", "Nie");
			await Task.Delay(10);
			if (!result.Canceled)
			{
				Environment.Exit(0);
			}
		}

		private async Task CardScannedAsync(string code)
		{
			try
			{
				// SelectedCompany is read inside the lambda, and PerformLoginAsync calls the
				// lambda only after its null check. Scanning a card before choosing a company
				// therefore shows a message instead of throwing.
				await PerformLoginAsync(() => Mediator.Send(new LoginByCardCommand(code, SelectedCompany.WorkstationId)));
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Wystąpił błąd podczas skanowania karty.");
				await DialogMessageService.Message("Wystąpił błąd " + ex.Message);
			}
			finally
			{
				// PerformLoginAsync shows the waiter and may return early without hiding it, so
				// the caller hides it here, including after exceptions.
				WaiterService.HideWaiter();
			}
		}

		private async Task LoginAsync()
		{
			try
			{
				// Whitespace-only input counts as empty. The check runs before PerformLoginAsync,
				// so no waiter is shown and no request is sent.
				var (LoginEmpty, PasswordEmpty) = (string.IsNullOrWhiteSpace(Login), string.IsNullOrWhiteSpace(Password));

				if (LoginEmpty || PasswordEmpty)
				{
					await DialogMessageService.Message("[401] Błąd autoryzacji użytkownika. Nieprawidłowe dane logowania.");
					return;
				}

				await PerformLoginAsync(() => Mediator.Send(new LoginCommand(Login, Password, SelectedCompany.WorkstationId)));
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Wystąpił błąd podczas logowania.");
				await DialogMessageService.Message("Wystąpił błąd " + ex.Message);
			}
			finally
			{
				WaiterService.HideWaiter(); ;
			}
		}

		/// <summary>
		/// Shared by password and card login: the caller supplies only the command to send. This
		/// method handles the company check, configuration, session state and navigation.
		/// Exceptions propagate to the caller's catch block, which also hides the waiter shown
		/// here.
		/// </summary>
		private async Task PerformLoginAsync(Func<Task<IResult>> loginAction)
		{
			if (SelectedCompany == null)
			{
				await DialogMessageService.Message("Błąd logowania. Nie wybrano firmy.");
				return;
			}

			WaiterService.ShowWaiter();

			// Configuration is fetched again right before logging in. A failure here aborts the
			// login before any company identity is set.
			if (!await RetrieveSystemInformation())
			{
				await DialogMessageService.Message("Nie udało się pobrać konfiguracji firmy. Skontaktuj się z administratorem.");
				return;
			}

			CurrentCompanyService.CompanyId = SelectedCompany.Id;
			CurrentCompanyService.CompanyName = SelectedCompany.Name;
			// These are set before the login action runs, so they are already in place while it
			// executes. new Uri throws for an address that is not an absolute URI, and the
			// caller's catch reports that.
			CurrentCompanyService.APIUri = new Uri(SelectedCompany.Address);

			var loginResult = await loginAction();
			if (loginResult.IsSuccess)
			{
				WorkstationSettings settings = await CacheService.GetWorkstationSettings();

				// A workstation-level price type, when present, overrides the one just copied from
				// the system information.
				if (settings.SalePriceTypeId.HasValue)
				{
					CurrentCompanyService.SalePriceType = settings.SalePriceTypeId.Value;
				}

				// The cache is cleared only after the workstation settings have been read from it.
				CacheService.ClearCache();

				CurrentCompanyService.LogOn();
				NavigationManager.NavigateTo("/MainPage");

				// Saved after navigation is requested. OnInitializedAsync reads this value to
				// preselect the company next time.
				await Mediator.Send(new AddEditSettingByCompanyIdAndGuidCommand(){Guid = ClientSetting.COMPANY_LAST_LOGGED, Code = "COMPANY_LAST_LOGGED", ValueInt = SelectedCompany.Id});
			}
			else
			{
				// A rejected login undoes the identity set above. The system-information fields
				// stay as they were loaded.
				CurrentCompanyService.CompanyId = null;
				CurrentCompanyService.CompanyName = null;
				CurrentCompanyService.APIUri = null;
				await DialogMessageService.Message(loginResult.Message);
			}
		}

		/// <summary>
		/// Bound as the picker's ValueChanged callback, and also called once during initialization.
		/// A null value clears the selection and the login, but the password field is kept. Errors
		/// are only logged, with no dialog.
		/// </summary>
		private async Task SelectedCompanyChanged(CompanyDataModel newValue)
		{
			try
			{
				SelectedCompany = newValue;
				WaiterService.ShowWaiter();
				// Prefills the login field with the company's default login each time the company
				// changes, overwriting anything already typed.
				Login = SelectedCompany?.Login;
				await RetrieveSystemInformation();
				CurrentCompanyService.CompanyChanged();
			}
			catch (Exception ex)
			{
				Logger.LogError(ex, "Wystąpił błąd podczas zmiany firmy.");
			}
			finally
			{
				WaiterService.HideWaiter();
			}
		}

		private async Task<bool> RetrieveSystemInformation()
		{
			// With no company selected, the address passed is null.
			var result = await Mediator.Send(new CustomRetrieveSystemInformationQuery(SelectedCompany?.Address));

			if (result.IsSuccess)
			{
				CurrentCompanyService.ClientNumber = result.Data.ClientNumber;
				CurrentCompanyService.AccountManagerName = result.Data.AccountManagerName;
				CurrentCompanyService.AccountManagerPhone = result.Data.AccountManagerPhone;
				CurrentCompanyService.AccountManagerEmail = result.Data.AccountManagerEmail;
				CurrentCompanyService.IsDemo = result.Data.IsDemo;
				CurrentCompanyService.AdyenTestMode = result.Data.AdyenTestMode;
				CurrentCompanyService.IsTest = result.Data.IsTest;
				CurrentCompanyService.SalePriceType = result.Data.SalePriceType;
				CurrentCompanyService.VatNpSettings = result.Data.VatNpSettings;
				// Each method's Id must have a value, because .Value on a null Id throws
				// InvalidOperationException and that exception escapes this method.
				CurrentCompanyService.AdditionalPaymentMethods = result.Data.AdditionalPaymentMethods
					.Select(x =>
					{
						return new AdditionalPaymentMethod(x.Id.Value, x.Name);
					}).ToList();
				// Enabled only when the server flag is on and at least one method exists. A true
				// flag with an empty list gives false.
				CurrentCompanyService.IsAdditionalPaymentEnable = result.Data.IsAdditionalPaymentMethodEnable && !(CurrentCompanyService.AdditionalPaymentMethods.Count < 1);
				CurrentCompanyService.IsGiftCardEnable = result.Data.IsGiftCardEnable;
				CurrentCompanyService.RequireVerificationBeforeOpenDrawer = result.Data.RequireVerificationBeforeOpenDrawer;
				CurrentCompanyService.IncludeContractorDiscountPercentage = result.Data.IncludeContractorDiscountPercentage;
				CurrentCompanyService.InformAboutOutOfStockProduct = result.Data.InformAboutOutOfStockProduct;
				CurrentCompanyService.InformAboutMissingClientCardBeforePayment = result.Data.InformAboutMissingClientCardBeforePayment;
				CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument = result.Data.AllowIssuingWarehouseDocumentWithoutSaleDocument;

				return true;
			}
			else if (result.ErrorCode == ErrorCode.SETTINGS_NOT_INIT)
			{
				// Only the not-initialized error gets its own message here. Other failures fall
				// through to the reset silently, and PerformLoginAsync then shows its own message.
				await DialogMessageService.Message("Serwer nie został poprawnie skonfigurowany. Najpierw dokończ konfiguracje serwera Lorvomex Detal.");
			}

			// On any failure the shared service is reset to defaults, so settings from a
			// previously selected company do not linger.
			CurrentCompanyService.ClientNumber = null;
			CurrentCompanyService.AccountManagerName = null;
			CurrentCompanyService.AccountManagerPhone = null;
			CurrentCompanyService.AccountManagerEmail = null;
			CurrentCompanyService.IsDemo = false;
			CurrentCompanyService.IsTest = false;
			CurrentCompanyService.AdditionalPaymentMethods = new List<AdditionalPaymentMethod>();
			CurrentCompanyService.IsAdditionalPaymentEnable = false;
			CurrentCompanyService.IsGiftCardEnable = false;
			CurrentCompanyService.RequireVerificationBeforeOpenDrawer = false;
			CurrentCompanyService.IncludeContractorDiscountPercentage = false;
			CurrentCompanyService.InformAboutOutOfStockProduct = false;
			CurrentCompanyService.InformAboutMissingClientCardBeforePayment = false;
			CurrentCompanyService.AllowIssuingWarehouseDocumentWithoutSaleDocument = false;
			CurrentCompanyService.SalePriceType = Server.Shared.WellKnown.LorvomexEnums.SalePriceType.Retail;
			CurrentCompanyService.VatNpSettings = Server.Shared.WellKnown.LorvomexEnums.NonVatPositionSettings.Neglected;

			return false;
		}

		private void Companies()
		{
			NavigationManager.NavigateTo("/Companies");
		}

		/// <summary>
		/// Unhooks the scanner event only on explicit disposal. disposedValue makes repeated calls
		/// do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					BarcodeScanner.NewBarcodeScanned -= CardScannedAsync;
				}

				disposedValue = true;
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Built by hand: sequence numbers are fixed constants so Blazor's diffing can match frames
		/// between renders. They must not be computed at runtime.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			// While loading, only the spinner is emitted and the rest of the tree is skipped.
			if (isLoading)
			{
				builder.OpenComponent<MudProgressCircular>(0);
				builder.AddComponentParameter(1, "Class", "progress-center");
				builder.AddComponentParameter(2, "Size", Size.Large);
				builder.AddComponentParameter(3, "Color", Color.Primary);
				builder.AddComponentParameter(4, "Indeterminate", true);
				builder.CloseComponent();
				return;
			}

			builder.OpenElement(5, "div");
			builder.AddAttribute(6, "spellcheck", "false");
			builder.OpenComponent<MudItem>(7);
			builder.AddComponentParameter(8, "Class", "mainContainer");
			builder.AddAttribute(9, "ChildContent", (RenderFragment)(container =>
			{
				container.OpenComponent<MudItem>(10);
				container.AddComponentParameter(11, "Class", "mainHeader");
				container.AddAttribute(12, "ChildContent", (RenderFragment)BuildHeader);
				container.CloseComponent();

				container.OpenComponent<MudItem>(13);
				container.AddComponentParameter(14, "Class", "mainBody");
				container.AddAttribute(15, "ChildContent", (RenderFragment)BuildBody);
				container.CloseComponent();

				container.OpenComponent<Footer>(16);
				container.AddComponentParameter(17, "Login", true);
				// Stores the rendered Footer instance so OnAfterRenderAsync can refresh it.
				container.AddComponentReferenceCapture(18, value => footer = (Footer)value);
				container.CloseComponent();
			}));
			builder.CloseComponent();
			builder.CloseElement();
		}

		private void BuildHeader(RenderTreeBuilder header)
		{
			header.OpenComponent<Header>(20);
			header.AddComponentParameter(21, "ImageHidden", true);
			header.AddAttribute(22, "RightSide", (RenderFragment)(rightSide =>
			{
				rightSide.OpenComponent<SquaredButton>(23);
				rightSide.AddComponentParameter(24, "Icon", CustomIcons.Settings);
				// The settings button leads to the company management page.
				rightSide.AddComponentParameter(25, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, Companies));
				rightSide.CloseComponent();

				rightSide.OpenComponent<SquaredButton>(26);
				rightSide.AddComponentParameter(27, "Icon", CustomIcons.Close);
				rightSide.AddComponentParameter(28, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, ExitAsync));
				rightSide.CloseComponent();
			}));
			header.CloseComponent();
		}

		private void BuildBody(RenderTreeBuilder body)
		{
			body.OpenComponent<MudItem>(30);
			body.AddComponentParameter(31, "Class", "loginMainGrid");
			body.AddAttribute(32, "ChildContent", (RenderFragment)(grid =>
			{
				grid.OpenComponent<MudItem>(33);
				grid.AddComponentParameter(34, "Class", "firstLoginGridColumn");
				grid.AddAttribute(35, "ChildContent", (RenderFragment)(column =>
				{
					column.OpenComponent<MudImage>(36);
					column.AddComponentParameter(37, "Class", "loginImage");
					column.AddComponentParameter(38, "Src", "_content/Lorvomex.Detal.Common.UI/images/LorvomexDetalLogo.svg");
					column.CloseComponent();

					column.OpenComponent<MudText>(39);
					column.AddComponentParameter(40, "Class", "loginImageText");
					column.AddAttribute(41, "ChildContent", (RenderFragment)(text => text.AddContent(42, "System kasowy")));
					column.CloseComponent();
				}));
				grid.CloseComponent();

				grid.OpenComponent<MudItem>(43);
				grid.AddComponentParameter(44, "Class", "secondLoginGridColumn");
				grid.AddAttribute(45, "ChildContent", (RenderFragment)(column =>
				{
					column.OpenComponent<MudItem>(46);
					column.AddComponentParameter(47, "Class", "loginInfoContainer");
					column.AddAttribute(48, "ChildContent", (RenderFragment)BuildLoginInfo);
					column.CloseComponent();

					column.OpenComponent<MudForm>(49);
					column.AddAttribute(50, "ChildContent", (RenderFragment)BuildLoginForm);
					column.CloseComponent();
				}));
				grid.CloseComponent();
			}));
			body.CloseComponent();
		}

		private void BuildLoginInfo(RenderTreeBuilder info)
		{
			info.OpenComponent<MudLink>(60);
			info.AddComponentParameter(61, "Href", "");
			info.AddComponentParameter(62, "Underline", Underline.None);
			info.AddComponentParameter(63, "Class", "loginCardInfo");
			info.AddComponentParameter(64, "Typo", Typo.h4);
			info.AddComponentParameter(65, "Color", Color.Primary);
			info.AddAttribute(66, "ChildContent", (RenderFragment)(link =>
			{
				link.OpenComponent<MudIcon>(67);
				link.AddComponentParameter(68, "Icon", CustomIcons.Scan);
				link.AddComponentParameter(69, "Size", Size.Large);
				link.CloseComponent();
				link.AddMarkupContent(70, " Zeskanuj kartę");
			}));
			info.CloseComponent();

			info.OpenComponent<MudText>(71);
			info.AddComponentParameter(72, "Typo", Typo.h6);
			info.AddAttribute(73, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(74, "lub zaloguj się")));
			info.CloseComponent();
		}

		private void BuildLoginForm(RenderTreeBuilder form)
		{
			form.OpenComponent<MudSelect<CompanyDataModel>>(80);
			form.AddComponentParameter(81, "ref", "MudSelectCompanies");
			form.AddComponentParameter(82, "Class", "picker");
			// A null selection shows placeholder text instead of a company name.
			form.AddComponentParameter(83, "ToStringFunc", new Func<CompanyDataModel, string>(p => p?.Name ?? "Wybierz..."));
			form.AddComponentParameter(84, "TransformOrigin", Origin.TopCenter);
			form.AddComponentParameter(85, "AnchorOrigin", Origin.BottomCenter);
			form.AddComponentParameter(86, "AdornmentIcon", CustomIcons.ChevronDown);
			form.AddComponentParameter(87, "IconSize", Size.Large);
			form.AddComponentParameter(88, "AdornmentColor", Color.Secondary);
			form.AddComponentParameter(89, "Underline", false);
			form.AddComponentParameter(90, "Variant", Variant.Text);
			form.AddComponentParameter(91, "Value", SelectedCompany);
			// Routing the change through SelectedCompanyChanged means that picking a company
			// reloads its configuration and default login.
			form.AddComponentParameter(92, "ValueChanged", EventCallback.Factory.Create<CompanyDataModel>(this, SelectedCompanyChanged));
			form.AddAttribute(93, "ChildContent", (RenderFragment)(items =>
			{
				if (CompaniesList != null)
				{
					// The same sequence numbers, 94 to 97, are reused for each item, which is how
					// Blazor expects loops to be written.
					foreach (var item in CompaniesList)
					{
						items.OpenComponent<MudSelectItem<CompanyDataModel>>(94);
						items.AddComponentParameter(95, "Value", item);
						items.AddAttribute(96, "ChildContent", (RenderFragment)(content => content.AddContent(97, item.Name)));
						items.CloseComponent();
					}
				}
			}));
			form.CloseComponent();

			form.OpenComponent<MudTextField<string>>(100);
			form.AddComponentParameter(101, "id", "input-login");
			form.AddComponentParameter(102, "Class", "inputTextField");
			form.AddComponentParameter(103, "Label", "Login");
			form.AddComponentParameter(104, "Underline", false);
			form.AddComponentParameter(105, "Placeholder", " ");
			form.AddComponentParameter(106, "Value", Login);
			// Value and ValueChanged form a manual two-way binding. Without ValueChanged the typed
			// text would never reach Login.
			form.AddComponentParameter(107, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Login = value));
			form.CloseComponent();

			form.OpenComponent<MudTextField<string>>(110);
			form.AddComponentParameter(111, "id", "input-password");
			form.AddComponentParameter(112, "Class", "inputTextField");
			form.AddComponentParameter(113, "Label", "Hasło");
			form.AddComponentParameter(114, "InputType", InputType.Password);
			form.AddComponentParameter(115, "Underline", false);
			form.AddComponentParameter(116, "Placeholder", " ");
			form.AddComponentParameter(117, "Value", Password);
			form.AddComponentParameter(118, "ValueChanged", EventCallback.Factory.Create<string>(this, value => Password = value));
			form.CloseComponent();

			form.OpenComponent<MudButton>(120);
			form.AddComponentParameter(121, "id", "login-submit-button");
			form.AddComponentParameter(122, "Variant", Variant.Filled);
			form.AddComponentParameter(123, "Color", Color.Primary);
			form.AddComponentParameter(124, "Class", "loginSubmitButton submitbutton");
			// Submitting runs LoginAsync, which validates the fields before any request is sent.
			form.AddComponentParameter(125, "OnClick", EventCallback.Factory.Create<MouseEventArgs>(this, LoginAsync));
			form.AddAttribute(126, "ChildContent", (RenderFragment)(button =>
			{
				button.OpenComponent<MudText>(127);
				button.AddComponentParameter(128, "Typo", Typo.h5);
				button.AddAttribute(129, "ChildContent", (RenderFragment)(text => text.AddMarkupContent(130, "Zaloguj się")));
				button.CloseComponent();
			}));
			form.CloseComponent();
		}
	}
}
