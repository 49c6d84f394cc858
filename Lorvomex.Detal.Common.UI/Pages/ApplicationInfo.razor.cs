/*
 * Backs a Blazor page showing the current company's account manager contact details and a helpdesk
 * link. The contact properties read the company service on every access, a loading flag clears
 * after a short delay, and the helpdesk handler hands a fixed address to an injected
 * environment-specific action.
 */
namespace Lorvomex.Detal.Common.UI.Pages
{
	using Microsoft.AspNetCore.Components;
	using Lorvomex.Detal.Common.UI.Interfaces;
	using Lorvomex.Detal.Common.Application.Interfaces;
	using Lorvomex.Detal.Common.Infrastructure.Interfaces;
	using Lorvomex.Detal.Client.Auth;
	using MediatR;
	using System.Threading.Tasks;
	using Microsoft.AspNetCore.Components.Authorization;
	using System.Security.Claims;
	using MudBlazor;


    public partial class ApplicationInfo
	{
		[Inject]
		private IReceiptQueueService ReceiptQueue { get; set; } = default!;
		[Inject]
		private IOSKService OSKService { get; set; } = default!;
		[Inject]
		private INavigationService NavigationService { get; set; }
		[Inject]
		private IWaiterService WaiterService { get; set; }
		[Inject]
		private IDialogMessageService DialogMessageService { get; set; }
		[Inject]
		private IMediator Mediator { get; set; } = default!;
		[Inject]
		private IBarcodeScannerService BarcodeScanner { get; set; } = default!;
		[Inject]
		private IWebApplicationStyleSupplier StyleSupplier { get; set; } = default!;
		[Inject]
		public ICurrentCompanyService CurrentCompanyService { get; set; }
		[Inject]
		public IApplicationInfoService ApplicationInfoService { get; set; }
		[Inject]
		public IEnvironmentSpecificAction EnvironmentSpecificAction { get; set; }
		/// <summary>
		/// Starts true so the first render sees the loading state; it flips only once, in
		/// OnInitializedAsync.
		/// </summary>
		private bool isLoading = true;
		/// <summary>
		/// Nothing is cached, so each render shows whatever the company service holds at that
		/// moment.
		/// </summary>
		public string Name => CurrentCompanyService.AccountManagerName;
		public string Phone => CurrentCompanyService.AccountManagerPhone;
		public string Email => CurrentCompanyService.AccountManagerEmail;

		protected override async Task OnInitializedAsync()
		{
			// Because this awaits, Blazor renders once with isLoading true, then renders again
			// with false after roughly 100 ms.
			await Task.Delay(100);
			isLoading = false;
		}

		/// <summary>
		/// The injected action decides how the browser is opened.
		/// </summary>
		private void helpdeskClicked()
		{
			EnvironmentSpecificAction.OpenDefaultBrowser("https://helpdesk.example/servicedesk/customer/portal/3");
		}
	}
}
