/*
 * Renders the footer status area, exposing company details, receipt-queue state and
 * device-connection state as text, inline SVG markup and MudBlazor colors for the markup to bind
 * to. Every getter reads the injected services at render time, so nothing is cached here.
 * OnInitialized subscribes to connection and company change events. Their handlers dispatch a
 * re-render through InvokeAsync. Dispose removes both subscriptions and sets a flag that the
 * dispatched work checks, so a render is requested only while the component is live and the
 * lifecycle service reports the application as active.
 */
using Microsoft.AspNetCore.Components;
using MudBlazor;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using System;
using System.Threading.Tasks;
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.UI.Components
{
	public partial class Footer : ComponentBase, IDisposable
	{
		[Inject] public IApplicationInfoService ApplicationInfo { get; set; }
		[Inject] public IApplicationLifecycleService ApplicationLifecycleService { get; set; }
		[Inject] IReceiptQueueService ReceiptQueue { get; set; }
		[Inject] public IConnectionsInfo ConnectionsInfo { get; set; }
		[Inject] public ICurrentCompanyService CurrentCompanyService { get; set; }
		[Inject] IOSKService OSKService { get; set; }
		[Inject] INavigationService NavigationService { get; set; }
		[Inject] IWaiterService WaiterService { get; set; }
		[Inject] IDialogMessageService DialogMessageService { get; set; }
		[Inject] IMediator Mediator { get; set; }
		[Inject] IBarcodeScannerService BarcodeScanner { get; set; }
		[Inject] IWebApplicationStyleSupplier StyleSupplier { get; set; }
		/// <summary>
		/// Selects which supplier color fontColor returns: false, the default, gives the standard
		/// footer color and true gives the login color.
		/// </summary>
		[Parameter] public bool Login { get; set; } = false;

		/// <summary>
		/// Flipped only by ToggleOpen, which does not call StateHasChanged itself.
		/// </summary>
		private bool isOpen = false;
		/// <summary>
		/// Checked both by callbacks already queued through InvokeAsync and by repeated Dispose
		/// calls.
		/// </summary>
		private bool isDisposed = false;
		private string fontColor
		{
			get
			{
				if (Login == false)
				{
					return StyleSupplier.FooterStandardColor;
				}
				else
				{
					return StyleSupplier.FooterLoginColor;
				}
			}
		}

		public bool IsDemo
		{
			get
			{
				return CurrentCompanyService.IsDemo;
			}
		}

		public bool IsTest
		{
			get
			{
				return CurrentCompanyService.IsTest;
			}
		}

		public string ClientNumberText
		{ 
			get
			{
				// A null ClientNumber leaves just the label, because C# string concatenation
				// treats null as empty.
				return "Nr klienta: " + CurrentCompanyService.ClientNumber;
			}
		}
		public string AccountManagerText
		{
			get
			{
				return "Opiekun: " + CurrentCompanyService.AccountManagerName + " Nr tel: " + CurrentCompanyService.AccountManagerPhone;
			}
		}
		public string QueueIcon
		{
			get
			{
				// Any nonzero count, negative included, selects the first markup, and only exactly
				// zero selects the second.
				if (ReceiptQueue.ElementsInQueue != 0)
				{
					return @"<g><rect fill=""none"" height=""24"" width=""24""/></g><g><path d=""M14,10H3v2h11V10z M14,6H3v2h11V6z M18,14v-4h-2v4h-4v2h4v4h2v-4h4v-2H18z M3,16h7v-2H3V16z""/></g>";
				}
				else
				{
					return @"<g><rect fill=""none"" height=""24"" width=""24""/></g><g><g><rect height=""2"" width=""11"" x=""3"" y=""10""/><rect height=""2"" width=""11"" x=""3"" y=""6""/><rect height=""2"" width=""7"" x=""3"" y=""14""/><polygon points=""20.59,11.93 16.34,16.17 14.22,14.05 12.81,15.46 16.34,19 22,13.34""/></g></g>";
				}
			}
		}
		/// <summary>
		/// Each icon getter returns raw SVG inner markup chosen only by the Connected flag of one
		/// connection, while the color getters below also look at Configured.
		/// </summary>
		public string APIIcon
		{
			get
			{
				if (ConnectionsInfo.WebAPI.Connected == false)
				{
					return @"<path d=""M24 .01c0-.01 0-.01 0 0L0 0v24h24V.01zM0 0h24v24H0V0zm0 0h24v24H0V0z"" fill=""none""/><path d=""M22.99 9C19.15 5.16 13.8 3.76 8.84 4.78l2.52 2.52c3.47-.17 6.99 1.05 9.63 3.7l2-2zm-4 4c-1.29-1.29-2.84-2.13-4.49-2.56l3.53 3.53.96-.97zM2 3.05L5.07 6.1C3.6 6.82 2.22 7.78 1 9l1.99 2c1.24-1.24 2.67-2.16 4.2-2.77l2.24 2.24C7.81 10.89 6.27 11.73 5 13v.01L6.99 15c1.36-1.36 3.14-2.04 4.92-2.06L18.98 20l1.27-1.26L3.29 1.79 2 3.05zM9 17l3 3 3-3c-1.65-1.66-4.34-1.66-6 0z""/>";
				}
				else
				{
					return @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M1 9l2 2c4.97-4.97 13.03-4.97 18 0l2-2C16.93 2.93 7.08 2.93 1 9zm8 8l3 3 3-3c-1.65-1.66-4.34-1.66-6 0zm-4-4l2 2c2.76-2.76 7.24-2.76 10 0l2-2C15.14 9.14 8.87 9.14 5 13z""/>";
				}
			}
		}
		public string PrinterIcon
		{
			get
			{
				if (ConnectionsInfo.Printer.Connected == false)
				{
					return @"<path d=""M0 0h24v24H0V0z"" fill=""none""/><path d=""M19.1 17H22v-6c0-1.7-1.3-3-3-3h-9l9.1 9zm-.1-7c.55 0 1 .45 1 1s-.45 1-1 1-1-.45-1-1 .45-1 1-1zm-1-3V3H6v1.1L9 7zM1.2 1.8L0 3l4.9 5C3.3 8.1 2 9.4 2 11v6h4v4h11.9l3 3 1.3-1.3-21-20.9zM8 19v-5h2.9l5 5H8z""/>";
				}
				else
				{
					return @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M19 8H5c-1.66 0-3 1.34-3 3v6h4v4h12v-4h4v-6c0-1.66-1.34-3-3-3zm-3 11H8v-5h8v5zm3-7c-.55 0-1-.45-1-1s.45-1 1-1 1 .45 1 1-.45 1-1 1zm-1-9H6v4h12V3z""/>";
				}
			}
		}
		public string POSIcon
		{
			get
			{
				if (ConnectionsInfo.POS.Connected == false)
				{
					return @"<rect fill=""none"" height=""24"" width=""24""/><path d=""M21.9,21.9L2.1,2.1L0.69,3.51l1.55,1.55C2.09,5.34,2.01,5.66,2.01,6L2,18c0,1.11,0.89,2,2,2h13.17l3.31,3.31L21.9,21.9z M4,12V8h1.17l4,4H4z M6.83,4H20c1.11,0,2,0.89,2,2v12c0,0.34-0.08,0.66-0.23,0.94L14.83,12H20V8h-9.17L6.83,4z""/>";
				}
				else
				{
					return @"<path d=""M0 0h24v24H0z"" fill=""none""/><path d=""M20 4H4c-1.11 0-1.99.89-1.99 2L2 18c0 1.11.89 2 2 2h16c1.11 0 2-.89 2-2V6c0-1.11-.89-2-2-2zm0 14H4v-6h16v6zm0-10H4V6h16v2z""/>";
				}
			}
		}
		public string ScaleIcon
		{
			get
			{
				if (ConnectionsInfo.Scale.Connected == false)
				{
					// The disconnected scale variant comes from CustomIcons rather than an inline
					// string.
					return CustomIcons.ScaleOff;
				}
				else
				{
					return @"<g><rect fill=""none"" height=""24"" width=""24""/></g><g><path d=""M14,11V8c4.56-0.58,8-3.1,8-6H2c0,2.9,3.44,5.42,8,6l0,3c-3.68,0.73-8,3.61-8,11h6v-2H4.13c0.93-6.83,6.65-7.2,7.87-7.2 s6.94,0.37,7.87,7.2H16v2h6C22,14.61,17.68,11.73,14,11z M12,22c-1.1,0-2-0.9-2-2c0-0.55,0.22-1.05,0.59-1.41 C11.39,17.79,16,16,16,16s-1.79,4.61-2.59,5.41C13.05,21.78,12.55,22,12,22z""/></g>";
				}
			}
		}

		public Color APIColor { get { return GetColor(ConnectionsInfo.WebAPI); } }
		public Color PrinterColor { get { return GetColor(ConnectionsInfo.Printer); } }
		public Color POSColor { get { return GetColor(ConnectionsInfo.POS); } }
		public Color ScaleColor { get { return GetColor(ConnectionsInfo.Scale); } }

		protected override void OnInitialized()
		{
			// Every subscription made here is removed in Dispose, because the services would
			// otherwise keep calling into a discarded component.
			ConnectionsInfo.OnStateChanged += ConnectionsInfo_OnStateChanged;
			CurrentCompanyService.OnCompanyChanged += CurrentCompanyService_OnCompanyChanged;
			base.OnInitialized();
		}

		public void ToggleOpen()
		{
			isOpen = !isOpen;
		}

		/// <summary>
		/// Lets outside code holding a reference to this component request a re-render.
		/// </summary>
		public void RefreshMe()
		{
			StateHasChanged();
		}

		/// <summary>
		/// Maps a connection to three colors. Connected gives Success, disconnected and
		/// unconfigured gives Dark, and configured but disconnected gives Error. For example, a
		/// printer with Configured=true and Connected=false returns Error.
		/// </summary>
		private Color GetColor(IConnectionInfo conInfo)
		{
			if (conInfo.Connected)
			{
				return Color.Success;
			}
			else
			{
				if (conInfo.Configured == false)
					return Color.Dark;
				else
					return Color.Error;
			}
		}

		private async Task CurrentCompanyService_OnCompanyChanged()
		{
			
			// The disposal and lifecycle checks sit inside the dispatched delegate, so they are
			// evaluated when it runs on the render context, not when the event was raised.
			await InvokeAsync(() =>
			{
				if (!isDisposed)
				{
					if (ApplicationLifecycleService.IsActive)
					{
						StateHasChanged();
					}
				}
			});
		}

		private void ConnectionsInfo_OnStateChanged()
		{
			// Unlike the company handler, this one starts InvokeAsync without awaiting it, so the
			// event's raiser does not wait for the dispatched check.
			InvokeAsync(() =>
			{
				if (!isDisposed)
				{
					if (ApplicationLifecycleService.IsActive)
					{
						StateHasChanged();
					}
				}
			});
		}

		/// <summary>
		/// Subscriptions are removed before the flag is set. Callbacks that were already queued
		/// still run, but they see isDisposed and skip StateHasChanged, and a second Dispose
		/// returns early.
		/// </summary>
		public void Dispose()
		{
			// Zapobieganie wielokrotnemu dispose
			if (isDisposed)
				return;

			// Odsubskrybowanie eventów
			ConnectionsInfo.OnStateChanged -= ConnectionsInfo_OnStateChanged;
			CurrentCompanyService.OnCompanyChanged -= CurrentCompanyService_OnCompanyChanged;

			// Ustawienie flagi dispose
			isDisposed = true;
		}
	}
}
