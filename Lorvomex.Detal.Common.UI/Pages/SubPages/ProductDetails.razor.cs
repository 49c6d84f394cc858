/*
 * Builds a product details page: it loads one product by id through a mediator query and combines
 * it with cached VAT rates, product kinds and groups into a details view model. It then checks the
 * user's permissions, the label printer setup and the product's stock state. From the page the
 * user can switch info views, open an attachment in the operating system's default program, add
 * the product to the receipt, or open a label printing dialog for a bounded count. Back navigation
 * returns to the list the user came from, chosen by the Category and SearchPhrase parameters.
 */
using MediatR;

using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

using MudBlazor;

using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Application.Models.CacheEntities;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Common.UI.Components;
using Lorvomex.Detal.Common.UI.Components.Dialogs;
using Lorvomex.Detal.Common.UI.Icons;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.UI.Pages.SubPages
{
	public partial class ProductDetails
	{
		/// <summary>
		/// Set true for the whole of initialization and reset in the finally block, so a thrown
		/// load still clears it.
		/// </summary>
		private bool isLoading;

		private bool canStockStatusOverview;

		private bool canViewStockLevels;

		private bool canPrintLabels;

		/// <summary>
		/// True only when the loaded printer configuration exists and has a non-blank printer IP.
		/// </summary>
		private bool printerConfigurated;

		[Inject]
		public NavigationManager navigationManager { get; set; } = null!;

		[Inject]
		public IJSRuntime JS { get; set; } = null!;

		[Inject]
		public ICacheService CacheService { get; set; } = null!;

		[Inject]
		public ICurrentCompanyService CurrentCompanyService { get; set; } = null!;

		[Inject]
		private ICurrentUserPermission CurrentUserPermission { get; set; } = null!;

		[Inject]
		protected IDialogService DialogService { get; private set; } = null!;

		[Inject]
		private IReceiptQueueService ReceiptQueue { get; set; } = null!;

		[Inject]
		private IOSKService OSKService { get; set; } = null!;

		[Inject]
		private INavigationService NavigationService { get; set; } = null!;

		[Inject]
		private IWaiterService WaiterService { get; set; } = null!;

		[Inject]
		private IDialogMessageService DialogMessageService { get; set; } = null!;

		[Inject]
		private IMediator Mediator { get; set; } = null!;

		[Inject]
		private IBarcodeScannerService BarcodeScanner { get; set; } = null!;

		[Inject]
		private ILabelPrinterConfigurationService labelPrinterConfigurationService { get; set; } = null!;

		[Inject]
		private IWebApplicationStyleSupplier StyleSupplier { get; set; } = null!;

		[Parameter]
		public CategoryModel Category { get; set; } = null;

		[Parameter]
		public ProductViewModel Product { get; set; } = null;

		[Parameter]
		public string SearchPhrase { get; set; } = null;

		[CascadingParameter]
		public MainLayoutViewModel MainLayoutViewModel { get; set; } = null;

		public ProductDetailsViewModel ProductDetail { get; set; } = null;

		public ProductDetailsInfoOptionEnum SelectedView { get; set; } = ProductDetailsInfoOptionEnum.ProductInfo;

		/// <summary>
		/// Column size for the info cells: 4 by default, lowered to 3 during initialization when
		/// stock levels are shown for a stockable product.
		/// </summary>
		private int xsSize = 4;

		/// <summary>
		/// Kept within 1 to 999 by the increase and decrease handlers.
		/// </summary>
		private int labelsToPrint = 1;

		/// <summary>
		/// Reads Product.ProductId, so the Product parameter must be set before initialization. If
		/// the product query fails, ProductDetail stays an empty model, but permissions, printer
		/// setup and stock state still load.
		/// </summary>
		protected override async Task OnInitializedAsync()
		{
			try
			{
				isLoading = true;
				ProductDetail = new ProductDetailsViewModel();
				// Cached lookups are loaded first because the product's VAT rate, kind and group
				// are stored only as ids and must be matched against them.
				IReadOnlyList<VatRate> vatRates = await CacheService.GetVatRates();
				IReadOnlyList<ProductKind> productsKinds = await CacheService.GetProductKinds();
				IReadOnlyList<ProductGroup> productGroups = await CacheService.GetProductGroups();
				IResult<RetrieveProductWithAttachmentsQueryResponse> productResult = await Mediator.Send(new RetrieveProductWithAttachmentByIdQuery(Product.ProductId));
				if (productResult.IsSuccess)
				{
					// The EAN code and default unit both come from the unit whose id is
					// EVIDENTIAL. If there is no such unit, both stay null.
					RetrieveProductQueryResponse.Unit cnvUnit = productResult.Data.Units.FirstOrDefault((RetrieveProductQueryResponse.Unit x) => x.Id == UnitOfMeasurement.EVIDENTIAL);
					// Uses the price whose type matches the current company's sale price type. If
					// none matches, Price gets its default value.
					RetrieveProductQueryResponse.Price Price = productResult.Data.Prices.FirstOrDefault((RetrieveProductQueryResponse.Price x) => x.Type == CurrentCompanyService.SalePriceType);
					VatRate VatRate = vatRates?.FirstOrDefault((VatRate x) => x.Id == productResult.Data.VatRateId);
					ProductDetail.Id = productResult.Data.Id;
					ProductDetail.ProductCode = productResult.Data.Code;
					ProductDetail.ProductName = productResult.Data.Name;
					ProductDetailsViewModel productDetail = ProductDetail;
					// Groups are matched on ErpId, not Id. A missing cache or no match gives an
					// empty string rather than null.
					productDetail.ProductGroup = ((productGroups != null) ? productGroups.FirstOrDefault((ProductGroup x) => x.ErpId == productResult.Data.GroupId)?.Name : null) ?? string.Empty;
					ProductDetail.EANCode = cnvUnit?.Barcodes?.FirstOrDefault((string x) => !string.IsNullOrEmpty(x));
					ProductDetail.Price = Price != null ? Price.Value : default;
					ProductDetail.VatRateCode = VatRate != null ? VatRate.Code : default;
					ProductDetail.DefaultUnitMeasure = cnvUnit?.Value;
					ProductDetail.Note = productResult.Data.Note;
					ProductDetail.KindName = productsKinds?.FirstOrDefault((ProductKind x) => x.Id == productResult.Data.KindId)?.Name;
					// Stored as display text, one of two fixed strings, not as a flag.
					ProductDetail.IsActive = (productResult.Data.IsActive ? "Aktywny" : "Nieaktywny");
					ProductDetail.PricePerKg = productResult.Data.PricePerKg;
					ProductDetail.PricePerLiter = productResult.Data.PricePerLiter;
					ProductDetail.WeightConverter = productResult.Data.WeightConverter;
					ProductDetail.CapacityConverter = productResult.Data.CapacityConverter;
					ProductDetail.MinPriceLastThirtyDays = productResult.Data.MinPriceLastThirtyDays;
					ProductDetail.Type = productResult.Data.Type;

					// Only the first photo attachment is shown. Its bytes become a base64 data URI
					// labelled as JPEG.
					var photo = productResult.Data.Attachments.FirstOrDefault(x => x.IsPhoto)?.Photo;

					if (photo != null)
					{
						ProductDetail.PhotoImage = photo != null ? "data:image/jpeg;base64," + Convert.ToBase64String(photo) : null;
					}

					// Rows are numbered from 1, and units with an empty Value are skipped before
					// numbering, so units A, "", B get No 1 and 2.
					int i = 1;

					foreach (RetrieveProductQueryResponse.Unit unit in productResult.Data.Units.Where((RetrieveProductQueryResponse.Unit x) => !string.IsNullOrEmpty(x.Value)))
					{
						ProductDetailsUnitsViewModel model = new ProductDetailsUnitsViewModel
						{
							Name = unit.Value,
							Converter = unit.Multiplier,
							No = i++
						};
						ProductDetail.Units.Add(model);
					}
					// The counter restarts so attachment rows are numbered from 1 on their own.
					// Photo attachments are left out of this list.
					i = 1;
					foreach (RetrieveProductWithAttachmentsQueryResponse.Attachment attachemnt in productResult.Data.Attachments.Where(x => !x.IsPhoto))
					{
						ProductDetailsAttachemntsViewModel model = new ProductDetailsAttachemntsViewModel();

						model.Name = attachemnt.Name;
						model.Description = attachemnt.Description;
						model.FileSize = attachemnt.FileSize;
						model.AttachemntId = attachemnt.Id;
						model.No = i++;

						ProductDetail.Attachments.Add(model);
					}

				}

				// These checks run whether or not the product query succeeded.
				canStockStatusOverview = await CurrentUserPermission.HasAccessAsync(Permission.WAREHOUSES_STATUS_OVERVIEW);

				canViewStockLevels = await CurrentUserPermission.HasAccessAsync(Permission.PRODUCTS_STOCK_LEVELS_VIEW);
				canPrintLabels = await CurrentUserPermission.HasAccessAsync(Permission.PRODUCTS_LABELS_PRINT);

				LabelPrinterSettingsModel printerConfiguration = await labelPrinterConfigurationService.GetConfigurationAsync();
				printerConfigurated = !string.IsNullOrWhiteSpace(printerConfiguration?.PrinterIP);

				// Services and bundles hold no stock, so they never get the extra stock column.
				if (canViewStockLevels && ProductDetail.Type != Server.Shared.WellKnown.LorvomexEnums.ProductType.Service && ProductDetail.Type != Server.Shared.WellKnown.LorvomexEnums.ProductType.Bundle)
				{
					xsSize = 3;
				}


				// Availability is the for-sale quantity of the default warehouse. If the query
				// fails, it keeps its default.
				IResult<RetrieveProductInventoryStateQueryResponse> productInventoryStateResponse = await Mediator.Send(new RetrieveProductInventoryStateQuery(Product.ProductId));

				if (productInventoryStateResponse.IsSuccess)
				{
					ProductDetail.Availability = productInventoryStateResponse.Data.DefaultWarehouse.ForSale;
				}
			}
			finally
			{
				isLoading = false;
			}
		}

		/// <summary>
		/// Three cases: no category and no search goes back to selling; a search without a category
		/// reopens the product search with the phrase; any category returns to that category's
		/// product list.
		/// </summary>
		public void Back()
		{
			if (Category == null && string.IsNullOrEmpty(SearchPhrase))
			{
				NavigationService.Navigate(ApplicationPage.Sell);
			}
			else if (Category == null && !string.IsNullOrEmpty(SearchPhrase))
			{
				NavigationService.Navigate(ApplicationPage.Categories, new Dictionary<string, object>
				{
					{
						"SearchPhrase",
						SearchPhrase
					},
					{
						"CurrentMode",
						SearchMode.Product
					}
				});
			}
			else
			{
				NavigationService.Navigate(ApplicationPage.ProductsOfCategory, new Dictionary<string, object>
				{
					{
						"Category",
						Category
					}
				});
			}
		}

		/// <summary>
		/// Fetches the attachment content by product and attachment id. If the query fails, nothing
		/// happens. Any error while writing or starting the file is shown in a message dialog.
		/// </summary>
		public async Task OpenAttachment(ProductDetailsAttachemntsViewModel attachment)
		{
			var result = await Mediator.Send(new RetrieveProductAttachmentsByIdQuery(ProductDetail.Id,attachment.AttachemntId));

			if (result.IsSuccess)
			{
				try
				{
					// GetTempFileName creates an empty file. ChangeExtension only builds a new
					// path carrying the attachment's extension, so the shell can pick the
					// associated program for the file written there.
					string tempPath = Path.ChangeExtension(Path.GetTempFileName(), result.Data.Extension);
					File.WriteAllBytes(tempPath, result.Data.Content);
					ProcessStartInfo processStartInfo = new ProcessStartInfo
					{
						UseShellExecute = true,
						FileName = tempPath
					};
					Process process = new Process
					{
						EnableRaisingEvents = true,
						StartInfo = processStartInfo
					};
					process.Start();
					
				}
				catch (Exception ex)
				{
					await DialogMessageService.Message(ex.Message);
				}
			}
		}

		/// <summary>
		/// Only stores the choice; the page markup decides which section to render from
		/// SelectedView.
		/// </summary>
		public void ChangeView(ProductDetailsInfoOptionEnum option)
		{
			SelectedView = option;
		}

		/// <summary>
		/// Uses the cascaded layout model, so MainLayoutViewModel must be supplied by a parent.
		/// Navigation to the sell page happens only after the add completes.
		/// </summary>
		public async Task AddProductToReceipt(ProductViewModel model)
		{
			await MainLayoutViewModel.AddNewProduct(model.ProductId, model.Quantity, model.UnitOfMeasure);
			NavigationService.Navigate(ApplicationPage.Sell);
		}

		/// <summary>
		/// Caps the count at 999, so a press at 999 leaves it unchanged.
		/// </summary>
		private void IncreaseLabelCount()
		{
			if (labelsToPrint < 999)
				labelsToPrint++;
		}

		private void DecreaseLabelCount()
		{
			// Floor of 1: a print always asks for at least one label.
			if (labelsToPrint > 1)
				labelsToPrint--;
		}

		/// <summary>
		/// Passes the chosen count and a one-item list with this product's id to the confirmation
		/// dialog. An exception while opening the dialog is written to the console and not shown to
		/// the user.
		/// </summary>
		private async Task PrintLabels()
		{
			try
			{
				await DialogService.ShowAsync<PrintLabelsConfirmationDialog>(
					"Potwierdzenie wydruku etykiet",
					new DialogParameters
					{
						{ "Quantity", labelsToPrint },
						{ "ProductIds", new List<int> { Product.ProductId } }
					});
			}
			catch (Exception ex)
			{
				Console.WriteLine($"Błąd podczas otwierania dialogu: {ex}");
			}
		}
	}
}
