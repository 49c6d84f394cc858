using System.Threading;
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Models;
using MediatR;
using Microsoft.JSInterop;
using MudBlazor;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Business.Exceptions;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.Business.ValueObjects;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Products.Queries;
using Lorvomex.Detal.Server.Application.Features.Products.Responses;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Application.Features.WarehouseDocuments.Commands;
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using VatRate = Lorvomex.Detal.Server.Shared.CacheEntities.VatRate;

namespace Lorvomex.Detal.Common.UI.ViewModels;

/// <summary>
/// Carries no data, so listeners re-read whatever properties they need after it fires.
/// </summary>
public delegate void ViewModelStateChanged();

/// <summary>
/// Carries the position that was just appended or whose quantity grew. The returned Task is not
/// awaited at the invocation sites in this class, so the calling method carries on while a
/// handler's asynchronous part is still running.
/// </summary>
public delegate Task NewPositionAddedOrQuantityChanged(SaleDocumentPositionViewModel element);

/// <summary>
/// Domain and Positions stay null from construction until PrepareViewModel runs. Until then, any
/// member that dereferences them directly throws a NullReferenceException, but the read-only
/// summary properties fall back to defaults.
/// </summary>
public class MainLayoutViewModel
{
    private readonly IWaiterService waiterService;
    private readonly IServiceProvider serviceProvider;
    private readonly IMediator mediator;
    private readonly IDialogMessageService dialogMessageService;
    private readonly ICacheService cacheService;
    private readonly ICurrentCompanyService currentCompanyService;
    private readonly IMapper mapper;
    private readonly IProductViewModelMapper productViewModelMapper;
    private readonly IDetalScaleService scaleService;
    /// <summary>
    /// Holds the current document. PrepareViewModel replaces it and Disown sets it to null. Getters
    /// read it with null-conditional access, while setters and commands dereference it directly.
    /// </summary>
    private ReceiptDocument Domain;

    /// <summary>
    /// Only stores the dependencies and creates no document. The cache service arrives under the
    /// parameter name vatRateService and is kept in cacheService.
    /// </summary>
    public MainLayoutViewModel(
        IWaiterService waiterService,
        IServiceProvider serviceProvider,
        IMediator mediator,
        IDialogMessageService dialogMessageService,
        ICacheService vatRateService,
        ICurrentCompanyService currentCompanyService,
        IMapper mapper,
        IProductViewModelMapper productViewModelMapper,
        IDetalScaleService scaleService)
    {
        this.waiterService = waiterService;
        this.serviceProvider = serviceProvider;
        this.mediator = mediator;
        this.dialogMessageService = dialogMessageService;
        cacheService = vatRateService;
        this.currentCompanyService = currentCompanyService;
        this.mapper = mapper;
        this.productViewModelMapper = productViewModelMapper;
        this.scaleService = scaleService;
    }

    /// <summary>
    /// Raised after most document or view-model changes, including every ReceiptChanged from the
    /// document once PrepareViewModel has subscribed.
    /// </summary>
    public event ViewModelStateChanged ViewModelStateChanged;

    /// <summary>
    /// Raised after a new position is appended and after each quantity increment of an existing
    /// position.
    /// </summary>
    public event NewPositionAddedOrQuantityChanged PositionAddedOrQuantityChanged;

    /// <summary>
    /// Chooses the label from the length of the identifier alone: exactly 11 characters gives
    /// "PESEL", and any other length gives "NIP", including null or empty. A 10-character value
    /// therefore shows "NIP".
    /// </summary>
    public string ContractorIdentifierText => (ContractorIdentifier?.Length ?? 0) == 11 ? "PESEL" : "NIP";

    /// <summary>
    /// Uses the same 11-character rule as ContractorIdentifierText, but returns "P" rather than
    /// "PESEL".
    /// </summary>
    public string ContractorShortIdentifierText => (ContractorIdentifier?.Length ?? 0) == 11 ? "P" : "NIP";

    /// <summary>
    /// Reading before PrepareViewModel gives null, but setting at that point throws, because the
    /// setter dereferences Domain directly.
    /// </summary>
    public string? ContractorIdentifier
    {
        get => Domain?.ContractorIdentifier;
        set => Domain.ContractorIdentifier = value;
    }

    public string? ClientCardNumber
    {
        get => Domain?.ClientCardNumber;
        set => Domain.ClientCardNumber = value;
    }

    /// <summary>
    /// Is null when there is no document or no contractor attached.
    /// </summary>
    public string? ContractorName => Domain?.Contractor?.Name;

    public int? ContractorDiscount => Domain?.Contractor?.Discount;

    public Contractor Contractor => Domain?.Contractor;

    /// <summary>
    /// Becomes true the first time the cashier confirms age, and only PrepareViewModel resets it.
    /// One confirmation therefore covers every later adult-only product on the same document.
    /// </summary>
    public bool IsAgeVerified { get; private set; }

    /// <summary>
    /// Falls back to Receipt when no document exists yet.
    /// </summary>
    public enumDocumentType DocumentType => Domain?.DocumentType ?? enumDocumentType.Receipt;

    /// <summary>
    /// Stops DomainSendWarehouseDocumentAsync from running twice at once, and lets the UI react
    /// while a send is in progress.
    /// </summary>
    public bool IsIssuingWarehouseDocument { get; private set; }

    public decimal TotalDiscounValueGross => Domain?.DiscountValueGross ?? decimal.Zero;

    public decimal ValueGross => Domain?.ValueGross ?? decimal.Zero;

    public bool HasVatNpPositions => Domain?.HasVatNpPositions ?? false;

    public bool HasFiscalPositions => Domain?.HasFiscalPositions ?? false;

    /// <summary>
    /// Must mirror Domain.Positions. Each add or remove in this class touches both the document
    /// collection and this list, so a change that updates only one side leaves the UI and the
    /// document out of step.
    /// </summary>
    public List<SaleDocumentPositionViewModel> Positions { get; private set; } = null!;
    /// <summary>
    /// Loaded once per document in PrepareViewModel. A lookup by VatRateId that finds nothing
    /// yields null, and that null is passed on to AddElement.
    /// </summary>
    public IReadOnlyList<VatRate> VatRates { get; private set; } = null!;
    /// <summary>
    /// AddPosition applies this to every newly appended position when it is above zero.
    /// PrepareViewModel resets it to 0, and it is cleared when it equals the discount of a
    /// contractor being removed.
    /// </summary>
    public int NewPositionDiscount { get; set; } = 0;
    /// <summary>
    /// True when the company service is missing, has a null or empty client number, or has the
    /// Undefined sale price type.
    /// </summary>
    public bool IsBadCompany => currentCompanyService is null || string.IsNullOrEmpty(currentCompanyService.ClientNumber) || currentCompanyService.SalePriceType == SalePriceType.Undefined;

    /// <summary>
    /// Removes the position's document element first and then the view model, which keeps both
    /// collections in step.
    /// </summary>
    public void RemovePosition(SaleDocumentPositionViewModel element)
    {
        Domain.Positions.RemoveElement(element.Domain);
        Positions.Remove(element);
    }

    /// <summary>
    /// Expects the caller to have already added element.Domain to Domain.Positions. If the document
    /// type rejects the position, the element is removed from the document again, so nothing is
    /// left that the list does not show.
    /// </summary>
    public async Task AddPosition(SaleDocumentPositionViewModel element, EANCodeType eanCodeType = EANCodeType.EAN)
    {
        if (!await CanAddPositionToCurrentDocument(element))
        {
            await Domain.Positions.RemoveElement(element.Domain);
            return;
        }

        // Clears the highlight on every position already in the list before appending the new one.
        Positions.ForEach(x => x.NewlyAdded = false);
        Positions.Add(element);
        // Fires before NewPositionDiscount and the scale dialog are applied, so handlers see the
        // position as the caller built it. It fires again after the scale dialog.
        PositionAddedOrQuantityChanged?.Invoke(element);
        // Runs after the caller has applied the contractor discount, so this value wins. For
        // example, a contractor discount of 5 with NewPositionDiscount 10 leaves the position at
        // 10%.
        if (NewPositionDiscount > 0)
        {
            element.Discount = true;
            element.DiscountValuePercent = NewPositionDiscount;
        }

        // Opens the scale dialog only for weight positions, only when the scale is open, and only
        // for the EAN code type. The overload that takes a value passes its own type here, so a
        // non-EAN type keeps the quantity it was given.
        if (element.IsWeightPosition && scaleService.IsOpen() && eanCodeType == EANCodeType.EAN)
        {
            await element.ShowScaleDialog();
            PositionAddedOrQuantityChanged?.Invoke(element);
        }
    }

    /// <summary>
    /// Handles a scanned code with an integer quantity. It merges the scan into an existing line
    /// when it can; otherwise it resolves one product, or lets the cashier choose one when several
    /// match the code. Every early return still passes through the finally block.
    /// </summary>
    public async Task AddNewProduct(string ean, int quantity)
    {
        using CancellationTokenSource cts = new();

        try
        {
            CancellationToken cancellationToken = cts.Token;
            // The token is cancelled in the finally block, so this delayed waiter call is told to
            // stop once the method ends, whichever path it took.
            await waiterService.ShowDelayedWaiter(cancellationToken);

            // Clears the highlight and refreshes the UI before any lookup, so a failed scan leaves
            // no position marked as new.
            Positions.ForEach(x => x.NewlyAdded = false);
            DomainChanged();

            // A null or empty code is rejected with a message before any server call.
            if (string.IsNullOrEmpty(ean))
            {
                await dialogMessageService.Message("Kod nie może być pusty.");
                return;
            }

            // Merges only into non-weight lines whose code came from a single-match lookup. Lines
            // chosen in the selection dialog have HasUniqueEan set to false, so scanning their
            // code again goes back to the server.
            SaleDocumentPositionViewModel? elem = Positions.FirstOrDefault(x => x.EANCode == ean && x.HasUniqueEan && !x.IsWeightPosition);
            if (elem is not null)
            {
                if (!await CanAddPositionToCurrentDocument(elem))
                {
                    return;
                }

                // This path bypasses AddPosition, so NewPositionDiscount and the scale dialog are
                // not applied again to the merged line.
                elem.IncrementQuantity(quantity);
                elem.NewlyAdded = true;
                PositionAddedOrQuantityChanged?.Invoke(elem);
                DomainChanged();
                return;
            }

            var result = await mediator.Send(new RetrieveProductsByBarcodeQuery(ean));
            if (!result.IsSuccess)
            {
                int? errorCode = result.ErrorCode;

                // A 404 error code gets the not-found message. Any other failure, including a
                // missing error code, gets the communication-error message.
                if (errorCode.HasValue && errorCode == 404)
                {
                    await dialogMessageService.Message("Nie udało się odnaleźć towaru, sprawdź konfigurację kodów paskowych na towarze w Lorvomex ERP Handel");
                    return;
                }

                await dialogMessageService.Message("Wystąpił błąd komunikacji z serwerem. Sprawdź czy masz dostęp do sieci i spróbuj ponownie.");
                return;
            }

            // With exactly one match, the product needs both a group id and a known group-active
            // flag. A null flag is handled the same way as a missing group.
            if (result.Data.Products.Count() == 1)
            {
                RetrieveProductsQueryResponse.Product resultProduct = result.Data.Products.First();
                int? groupId = resultProduct.GroupId;
                if (!(groupId.HasValue && resultProduct.GroupActive.HasValue))
                {
                    await dialogMessageService.Message("Zeskanowany produkt nie ma ustawionej grupy towarowej");
                    return;
                }

                if (!resultProduct.GroupActive.Value)
                {
                    await dialogMessageService.Message("Zeskanowany produkt należy do nieaktywnej grupy towarowej");
                    return;
                }

                // Shows the age dialog only for adult-only products that are not yet verified. If
                // it is declined or cancelled, no position is added.
                await VerifyCustomerAgeAsk(resultProduct.ForAdultsOnly);
                if (!IsAgeVerified && resultProduct.ForAdultsOnly)
                {
                    return;
                }

                // Checks stock only for goods, because Service and Other types skip it. A failed
                // stock query (null) aborts the add, while an out-of-stock answer (false) only
                // shows a warning and the product is still added.
                if (resultProduct.Type != ProductType.Service && resultProduct.Type != ProductType.Other)
                {
                    var onStockAnswer = await VerifyIsProductOnStock(resultProduct.Id);
                    if (!onStockAnswer.HasValue)
                    {
                        await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                        return;
                    }
                    else
                    {
                        if (!onStockAnswer.Value)
                        {
                            await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                        }
                    }
                }

                var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(resultProduct);
                VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == resultProduct.VatRateId);
                // Adds the product to the document before any view model exists, which is why
                // AddPosition has to undo this step when it rejects the position.
                var domElem = await Domain.Positions.AddElement(product, vatRate, ean, quantity);

                // A unique EAN marks the code as resolving to a single product, which lets later
                // scans of the same code merge at the lookup above.
                elem = new(domElem, dialogMessageService)
                {
                    HasUniqueEan = true
                };

                // Applies the contractor discount only when the company setting is on and the
                // contractor's discount is non-null and non-zero. A contractor at 5 gives this
                // position a 5% discount.
                if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                {
                    elem.Discount = true;
                    elem.DiscountValuePercent = ContractorDiscount.Value;
                }

                await AddPosition(elem);

                DomainChanged();
                return;
            }
            else if (result.Data.Products.All(x => !x.GroupId.HasValue || (x.GroupActive.HasValue && !x.GroupActive.Value)))
            {
                await dialogMessageService.Message("Znaleziono więcej niż jeden produkt, ale wszystkie nie mają uzupełnionej grupy towarowej lub jest ona nieaktywna.");
                return;
            }


            // Maps only products with an active group, using the company's sale price type and VAT
            // rates and units fetched from the cache service. This path does not use the VatRates
            // property.
            var products = productViewModelMapper.Map(result.Data.Products.Where(x => x.GroupId.HasValue && x.GroupActive.HasValue && x.GroupActive.Value),
                currentCompanyService.SalePriceType,
                await cacheService.GetVatRates(),
                await cacheService.GetUnitsOfMeasure());

            if (!products.Any())
            {
                await dialogMessageService.Message("Nie udało się odnaleźć towaru, sprawdź konfigurację kodów paskowych na towarze w Lorvomex ERP Handel");
                return;
            }
            else if (products.Count() == 1)
            {
                RetrieveProductsQueryResponse.Product selectedProduct = result.Data.Products.First(x => x.Id == products.First().ProductId);
                await VerifyCustomerAgeAsk(selectedProduct.ForAdultsOnly);
                if (!IsAgeVerified && selectedProduct.ForAdultsOnly)
                {
                    return;
                }

                if (selectedProduct.Type != ProductType.Service && selectedProduct.Type != ProductType.Other)
                {
                    var onStockAnswer = await VerifyIsProductOnStock(selectedProduct.Id);
                    if (!onStockAnswer.HasValue)
                    {
                        await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                        return;
                    }
                    else
                    {
                        if (!onStockAnswer.Value)
                        {
                            await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                        }
                    }
                }

                var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(selectedProduct);
                VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == selectedProduct.VatRateId);
                var domElem = await Domain.Positions.AddElement(product, vatRate, ean, quantity);

                elem = new(domElem, dialogMessageService)
                {
                    HasUniqueEan = true
                };

                if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                {
                    elem.Discount = true;
                    elem.DiscountValuePercent = ContractorDiscount.Value;
                }

                await AddPosition(elem);

                DomainChanged();
                return;
            }

            // Shows the choice full screen, and a backdrop click does not close it, so the cashier
            // has to pick a product or cancel.
            DialogOptions options = new()
            {
                BackdropClick = false,
                NoHeader = true,
                FullScreen = true
            };

            // The "Products" key has to match the parameter name the SelectProduct component
            // expects.
            DialogParameters parameters = new()
            {
                { "Products", products }
            };


            // Waits on the Result of the returned dialog reference, which completes when the
            // dialog closes.
            DialogResult dialogResult = await dialogMessageService.ShowNotification<Components.Dialogs.SelectProduct>(null, parameters, options).Result;
            // Cancelling adds nothing and falls through to the final UI refresh.
            if (!dialogResult.Canceled)
            {
                ProductViewModel selectedProductVM = (dialogResult.Data as ProductViewModel)!;

                // Merges into a non-weight line with the chosen product id whether or not that
                // line has a unique EAN, because the cashier picked the product explicitly.
                elem = Positions.FirstOrDefault(x => x.ProductId == selectedProductVM.ProductId && !x.IsWeightPosition);
                if (elem is not null)
                {
                    if (!await CanAddPositionToCurrentDocument(elem))
                    {
                        return;
                    }

                    elem.IncrementQuantity(quantity);
                    PositionAddedOrQuantityChanged?.Invoke(elem);
                    elem.NewlyAdded = true;
                    DomainChanged();
                    return;
                }
                else
                {
                    var selectedProduct = result.Data.Products.First(x => x.Id == selectedProductVM.ProductId);
                    await VerifyCustomerAgeAsk(selectedProduct.ForAdultsOnly);
                    if (!IsAgeVerified && selectedProduct.ForAdultsOnly)
                    {
                        return;
                    }

                    if (selectedProduct.Type != ProductType.Service && selectedProduct.Type != ProductType.Other)
                    {
                        var onStockAnswer = await VerifyIsProductOnStock(selectedProduct.Id);
                        if (!onStockAnswer.HasValue)
                        {
                            await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                            return;
                        }
                        else
                        {
                            if (!onStockAnswer.Value)
                            {
                                await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                            }
                        }
                    }

                    var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(selectedProduct);
                    VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == selectedProduct.VatRateId);
                    var domElem = await Domain.Positions.AddElement(product, vatRate, ean, quantity);

                    // The scanned code matches several products, so it is marked non-unique and a
                    // later scan of it opens the selection again rather than merging.
                    elem = new(domElem, dialogMessageService)
                    {
                        HasUniqueEan = false
                    };

                    if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                    {
                        elem.Discount = true;
                        elem.DiscountValuePercent = ContractorDiscount.Value;
                    }

                    await AddPosition(elem);
                }
            }

            DomainChanged();
        }
        catch (MissingPriceException)
        {
            // Builds the price-type label by removing "Price" from the enum member name, so a
            // member named RetailPrice would appear as Retail.
            await dialogMessageService.Message("Zeskanowany towar nie ma wprowadzonej ceny sprzedaży detalicznej (" + currentCompanyService.SalePriceType.ToString().Replace("Price", "") + "). Nie można dodać pozycji.");
            return;
        }
        catch (NonIntegerConverterException e)
        {
            await dialogMessageService.Message(e.Message, "Uwaga!");
            return;
        }
        catch (Exception e)
        {
            // Any other exception, including mapping or network errors, is shown as a message and
            // is not rethrown.
            await dialogMessageService.Message(e.Message, "Wystąpił nieoczekiwany błąd!");
            return;
        }
        finally
        {
            // Cancels the waiter token before hiding the waiter. This runs on every exit path,
            // including the early returns.
            cts.Cancel();
            waiterService.HideWaiter();
        }
    }

    /// <summary>
    /// Handles a code that comes with a value and a code type. Unlike the integer overload, it
    /// shows no waiter, clears no highlights and never merges into an existing line, so each call
    /// adds a new position. The value is parsed with Convert.ToDecimal under the current culture,
    /// and a parse failure reaches the generic catch.
    /// </summary>
    public async Task AddNewProduct(string code, string value, EANCodeType type)
    {
        using CancellationTokenSource cts = new();
        try
        {
            var result = await mediator.Send(new RetrieveProductsByBarcodeQuery(code));
            if (!result.IsSuccess)
            {
                int? errorCode = result.ErrorCode;
                if (errorCode.HasValue && errorCode == 404)
                {
                    await dialogMessageService.Message("Nie udało się odnaleźć towaru, sprawdź konfigurację kodów paskowych na towarze w Lorvomex ERP Handel");
                    return;
                }

                await dialogMessageService.Message("Wystąpił błąd komunikacji z serwerem. Sprawdź czy masz dostęp do sieci i spróbuj ponownie.");
                return;
            }

            if (result.Data.Products.Count() == 1)
            {
                RetrieveProductsQueryResponse.Product resultProduct = result.Data.Products.First();
                int? groupId = resultProduct.GroupId;
                if (!(groupId.HasValue && resultProduct.GroupActive.HasValue))
                {
                    await dialogMessageService.Message("Zeskanowany produkt nie ma ustawionej grupy towarowej");
                    return;
                }

                if (!resultProduct.GroupActive.Value)
                {
                    await dialogMessageService.Message("Zeskanowany produkt należy do nieaktywnej grupy towarowej");
                    return;
                }

                await VerifyCustomerAgeAsk(resultProduct.ForAdultsOnly);
                if (!IsAgeVerified && resultProduct.ForAdultsOnly)
                {
                    return;
                }

                if (resultProduct.Type != ProductType.Service && resultProduct.Type != ProductType.Other)
                {
                    var onStockAnswer = await VerifyIsProductOnStock(resultProduct.Id);
                    if (!onStockAnswer.HasValue)
                    {
                        await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                        return;
                    }
                    else
                    {
                        if (!onStockAnswer.Value)
                        {
                            await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                        }
                    }
                }

                var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(resultProduct);
                VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == resultProduct.VatRateId);
                // Passes the parsed decimal and the code type to AddElement, so the document can
                // handle types other than EAN.
                var domElem = await Domain.Positions.AddElement(product, vatRate, code, Convert.ToDecimal(value), type);

                SaleDocumentPositionViewModel elem = new(domElem, dialogMessageService)
                {
                    HasUniqueEan = true
                };

                if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                {
                    elem.Discount = true;
                    elem.DiscountValuePercent = ContractorDiscount.Value;
                }

                // Passes the code type on, so AddPosition skips the scale dialog for any type
                // other than EAN.
                await AddPosition(elem, type);

                DomainChanged();
                return;
            }
            else if (result.Data.Products.All(x => !x.GroupId.HasValue || (x.GroupActive.HasValue && !x.GroupActive.Value)))
            {
                await dialogMessageService.Message("Znaleziono więcej niż jeden produkt, ale wszystkie nie mają uzupełnionej grupy towarowej lub jest ona nieaktywna.");
                return;
            }

            var products = productViewModelMapper.Map(result.Data.Products.Where(x => x.GroupId.HasValue && x.GroupActive.HasValue && x.GroupActive.Value),
                currentCompanyService.SalePriceType,
                await cacheService.GetVatRates(),
                await cacheService.GetUnitsOfMeasure());

            if (!products.Any())
            {
                await dialogMessageService.Message("Nie udało się odnaleźć towaru, sprawdź konfigurację kodów paskowych na towarze w Lorvomex ERP Handel");
                return;
            }
            else if (products.Count() == 1)
            {
                var selectedProduct = result.Data.Products.First(x => x.Id == products.First().ProductId);
                await VerifyCustomerAgeAsk(selectedProduct.ForAdultsOnly);
                if (!IsAgeVerified && selectedProduct.ForAdultsOnly)
                {
                    return;
                }

                if (selectedProduct.Type != ProductType.Service && selectedProduct.Type != ProductType.Other)
                {
                    var onStockAnswer = await VerifyIsProductOnStock(selectedProduct.Id);
                    if (!onStockAnswer.HasValue)
                    {
                        await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                        return;
                    }
                    else
                    {
                        if (!onStockAnswer.Value)
                        {
                            await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                        }
                    }
                }

                var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(selectedProduct);
                VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == selectedProduct.VatRateId);
                var domElem = await Domain.Positions.AddElement(product, vatRate, code, Convert.ToDecimal(value), type);

                SaleDocumentPositionViewModel elem = new(domElem, dialogMessageService)
                {
                    HasUniqueEan = true
                };

                if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                {
                    elem.Discount = true;
                    elem.DiscountValuePercent = ContractorDiscount.Value;
                }

                await AddPosition(elem, type);

                DomainChanged();
                return;
            }

            DialogOptions options = new()
            {
                BackdropClick = false,
                NoHeader = true,
                FullScreen = true
            };

            DialogParameters parameters = new()
            {
                { "Products", products }
            };

            DialogResult dialogResult = await dialogMessageService.ShowNotification<Components.Dialogs.SelectProduct>(null, parameters, options).Result;
            if (!dialogResult.Canceled)
            {
                ProductViewModel selectedProductVM = (dialogResult.Data as ProductViewModel)!;
                // Even a product chosen in the dialog is added as a new line here, because this
                // overload does not search existing positions.
                RetrieveProductsQueryResponse.Product selectedProduct = result.Data.Products.First(x => x.Id == selectedProductVM.ProductId);

                await VerifyCustomerAgeAsk(selectedProduct.ForAdultsOnly);
                if (!IsAgeVerified && selectedProduct.ForAdultsOnly)
                {
                    return;
                }

                if (selectedProduct.Type != ProductType.Service && selectedProduct.Type != ProductType.Other)
                {
                    var onStockAnswer = await VerifyIsProductOnStock(selectedProduct.Id);
                    if (!onStockAnswer.HasValue)
                    {
                        await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                        return;
                    }
                    else
                    {
                        if (!onStockAnswer.Value)
                        {
                            await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                        }
                    }
                }

                var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(selectedProduct);
                VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == selectedProduct.VatRateId);
                var domElem = await Domain.Positions.AddElement(product, vatRate, code, Convert.ToDecimal(value), type);

                SaleDocumentPositionViewModel elem = new(domElem, dialogMessageService)
                {
                    HasUniqueEan = false
                };

                if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                {
                    elem.Discount = true;
                    elem.DiscountValuePercent = ContractorDiscount.Value;
                }

                await AddPosition(elem, type);
            }

            DomainChanged();
        }
        catch (MissingPriceException)
        {
            await dialogMessageService.Message("Zeskanowany towar nie ma wprowadzonej ceny sprzedaży detalicznej (" + currentCompanyService.SalePriceType.ToString().Replace("Price", "") + "). Nie można dodać pozycji.");
            return;
        }
        catch (NonIntegerConverterException e)
        {
            await dialogMessageService.Message(e.Message, "Uwaga!");
            return;
        }
        catch (BarCodeNotAssignToWeightUnitOfMeasure e)
        {
            await dialogMessageService.Message(e.Message, "Problem z konfiguracją towaru!");
            return;
        }
        catch (Exception e)
        {
            await dialogMessageService.Message(e.Message, "Wystąpił nieoczekiwany błąd!");
            return;
        }
        finally
        {
            cts.Cancel();
            waiterService.HideWaiter();
        }
    }

    /// <summary>
    /// Adds a product chosen by id rather than scanned. It merges into an existing non-weight line
    /// with the same product id and unit name; otherwise it queries the product and runs the age
    /// and stock checks. No group checks are made on this path.
    /// </summary>
    public async Task AddNewProduct(int productId, int quantity, string unitMeasure)
    {
        try
        {
            Positions.ForEach(x => x.NewlyAdded = false);
            // Shows the waiter at once rather than delayed, and the finally block hides it on
            // every exit.
            waiterService.ShowWaiter();
            DomainChanged();

            // Matching on both product and unit means the same product in a different unit becomes
            // a separate line.
            SaleDocumentPositionViewModel? elem = Positions.FirstOrDefault(x => x.ProductId == productId && x.UnitOfMeasure == unitMeasure && !x.IsWeightPosition);
            if (elem is null)
            {
                var result = await mediator.Send(new RetrieveProductByIdQuery(productId));
                if (!result.IsSuccess)
                {
                    int? errorCode = result.ErrorCode;
                    if (errorCode.HasValue && errorCode == 404)
                    {
                        await dialogMessageService.Message("Nie udało się odnaleźć towaru, sprawdź towar w Lorvomex ERP Handel");
                        return;
                    }

                    await dialogMessageService.Message("Wystąpił błąd komunikacji z serwerem. Sprawdź czy masz dostęp do sieci i spróbuj ponownie.");
                    return;
                }
                else
                {
                    await VerifyCustomerAgeAsk(result.Data.ForAdultsOnly);
                    if (!IsAgeVerified && result.Data.ForAdultsOnly)
                    {
                        return;
                    }

                    if (result.Data.Type != ProductType.Service && result.Data.Type != ProductType.Other)
                    {
                        var onStockAnswer = await VerifyIsProductOnStock(result.Data.Id);
                        if (!onStockAnswer.HasValue)
                        {
                            await dialogMessageService.Message("Nie udało się pobrać stanu handlowego dla towaru!");
                            return;
                        }
                        else
                        {
                            if (!onStockAnswer.Value)
                            {
                                await dialogMessageService.Message("Brak towaru na stanie. Dokument wydania magazynowego nie zostanie wystawiony w Lorvomex ERP Handel.");
                            }
                        }
                    }

                    // Takes the product's unit whose Id equals UnitOfMeasurement.EVIDENTIAL, and
                    // takes the line's barcode from that unit.
                    RetrieveProductQueryResponse.Unit unitOfMeasure = result.Data.Units.FirstOrDefault(x => x.Id.Equals(UnitOfMeasurement.EVIDENTIAL))!;
                    // Uses the first non-empty barcode of that unit, or null when the unit has no
                    // barcodes.
                    string? code = unitOfMeasure.Barcodes?.FirstOrDefault(x => !string.IsNullOrEmpty(x));
                    var product = mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product>(result.Data);
                    VatRate? vatRate = VatRates.FirstOrDefault(x => x.Id == result.Data.VatRateId);
                    var domElem = await Domain.Positions.AddElement(product, vatRate, code, quantity, mapper.Map<Lorvomex.Detal.Common.Business.ValueObjects.Product.Unit>(unitOfMeasure));

                    elem = new(domElem, dialogMessageService);
                    if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
                    {
                        elem.Discount = true;
                        elem.DiscountValuePercent = ContractorDiscount.Value;
                    }

                    await AddPosition(elem);
                }
            }
            else
            {
                // Checks the warehouse-document rule before changing the quantity, so a service
                // line on a WZ document is left unchanged.
                if (!await CanAddPositionToCurrentDocument(elem))
                {
                    return;
                }

                elem.NewlyAdded = true;
                elem.IncrementQuantity(quantity);
                PositionAddedOrQuantityChanged?.Invoke(elem);
            }

            DomainChanged();
        }
        catch (MissingPriceException)
        {
            await dialogMessageService.Message("Zeskanowany towar nie ma wprowadzonej ceny sprzedaży detalicznej (" + currentCompanyService.SalePriceType.ToString().Replace("Price", "") + "). Nie można dodać pozycji.");
            return;
        }
        catch (Exception e)
        {
            await dialogMessageService.Message(e.Message, "Wystąpił nieoczekiwany błąd!");
            return;
        }
        finally
        {
            waiterService.HideWaiter();
        }
    }

    /// <summary>
    /// Starts a new document. It must run before any member that uses Domain or Positions, and
    /// calling it again discards the current sale.
    /// </summary>
    public async Task PrepareViewModel()
    {
        // Disposes the previous document and unsubscribes from it, so its ReceiptChanged can no
        // longer reach this view model.
        if (Domain is not null)
        {
            Disown();
        }

        // Takes a new ReceiptDocument from the service provider on every call rather than reusing
        // one.
        Domain = (serviceProvider.GetService(typeof(ReceiptDocument)) as ReceiptDocument)!;

        Positions = new List<SaleDocumentPositionViewModel>();
        VatRates = await cacheService.GetVatRates();
        // Clears the per-sale settings, so a discount or age confirmation from the previous sale
        // does not carry over.
        NewPositionDiscount = 0;
        IsAgeVerified = false;

        // Subscribes last, after the state is initialised, so document changes refresh the UI
        // through DomainChanged.
        Domain.ReceiptChanged += DomainChanged;
    }

    /// <summary>
    /// The payment preparation methods below only forward their arguments to the current document.
    /// </summary>
    public void DomainPrepareCardPayment()
    {
        Domain.PrepareCardPayment();
    }

    public void DomainPrepareCashPayment(decimal? paymentValue = default)
    {
        Domain.PrepareCashPayment(paymentValue);
    }

    public void DomainPrepareGiftCardPayment(int giftCardReleaseId)
    {
        Domain.PrepareGiftCardPayment(giftCardReleaseId);
    }

    public void DomainPrepareAdditionalPayment(int additionalPaymentMethodId)
    {
        Domain.PrepareAdditionalPayment(additionalPaymentMethodId);
    }

    public void DomainPrepareCombinedPayments(List<Business.Data.CombinedPaymentDto> payments)
    {
        Domain.PrepareCombinedPayments(payments);
    }

    /// <summary>
    /// Demo companies always go through FiscalizeAsyncDemo rather than the real fiscalization.
    /// </summary>
    public Task<FiscalizationResult> DomainFiscalizeAsync()
    {
        if (currentCompanyService.IsDemo)
        {
            return Domain.FiscalizeAsyncDemo();
        }
        return Domain.FiscalizeAsync();
    }

    public async Task DomainSendAsync()
    {
        await Domain.SendAsync();
    }

    public async Task<FiscalizationResult> DomainFiscalizeInvoiceAsync(IssueInvoiceCommandResponse model, string paymentForm)
    {
        // In demo mode the invoice model and payment form are not used, and FiscalizeAsyncDemo
        // runs instead.
        return currentCompanyService.IsDemo ? await Domain.FiscalizeAsyncDemo() : await Domain.FiscalizeInvoiceAsync(model, paymentForm);
    }

    public async Task<IssueInvoiceCommandResponse> DomainSendInvoiceAsync()
    {
        return await Domain.SendInvoiceAsync();
    }

    public async Task<IResult<IssueWarehouseDocumentCommandResponse>> DomainSendWarehouseDocumentAsync()
    {
        // A second call while a send is running returns a failed result at once and does not call
        // the document.
        if (IsIssuingWarehouseDocument)
        {
            return Result<IssueWarehouseDocumentCommandResponse>.Fail("Wystawianie WZ jest już w toku.");
        }

        IsIssuingWarehouseDocument = true;
        // Notifies the UI before the waiter appears, so a screen bound to
        // IsIssuingWarehouseDocument can react straight away.
        ViewModelStateChanged?.Invoke();

        waiterService.ShowWaiter();
        try
        {
            return await Domain.SendWarehouseDocumentAsync();
        }
        finally
        {
            waiterService.HideWaiter();
            IsIssuingWarehouseDocument = false;
            ViewModelStateChanged?.Invoke();
        }
    }

    public Task<bool> DomainSendFiscalizeInvoice()
    {
        return Domain.SendFiscalizeInvoice();
    }

    public Task DomainPrintCardConfirmation(TerminalPaymentDetails terminalPaymentDetails, bool clientCopy)
    {
        return Domain.PrintCardConfirmation(terminalPaymentDetails, clientCopy);
    }

    /// <summary>
    /// Switching to an invoice needs a contractor identifier that is already set, for example by
    /// AddContractorToSale. Without one, an error is shown and nothing changes.
    /// </summary>
    public void ChangeToInvoice(ContractorViewModel contractor)
    {
        if (string.IsNullOrEmpty(ContractorIdentifier))
        {
            dialogMessageService.Error("Kontrahent nie posiada NIP-u ani PESEL-u. Nie można zmienić dokumentu na fakturę", "Zamień na fakturę");
            return;
        }

        Domain.Contractor = mapper.Map<Contractor>(contractor);
        Domain.DocumentType = enumDocumentType.Invoice;

        // Keeps a client card that is already entered and takes the contractor's card only when
        // the field is empty.
        if (string.IsNullOrEmpty(ClientCardNumber))
        {
            ClientCardNumber = contractor.CardNumber!;
        }

        // Only positions without a discount receive the contractor discount. With a contractor at
        // 5, an undiscounted line becomes 5% while a line already at 10% stays at 10%.
        if (currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount.HasValue && ContractorDiscount != 0)
        {
            var positionsToDiscount = Positions.Where(x => !x.Discount).ToList();
            positionsToDiscount.ForEach(x => x.Discount = true);
            positionsToDiscount.ForEach(x => x.DiscountValuePercent = ContractorDiscount.Value);
        }
    }

    /// <summary>
    /// Turns the sale into a warehouse document. It removes every service position from both the
    /// document and the list, then sets the contractor and the document type. It makes no
    /// identifier or discount changes.
    /// </summary>
    public async Task ChangeToWarehouseDocument(ContractorViewModel contractor)
    {
        // Copies the service positions into a separate list, so removing them from Positions
        // inside the loop does not change the collection being iterated.
        List<SaleDocumentPositionViewModel> servicePositions = Positions.Where(position => position.IsService).ToList();
        if (servicePositions.Any())
        {
            await dialogMessageService.Message("Pozycje usługowe nie mogą znajdować się na dokumencie WZ i zostaną usunięte.");

            foreach (SaleDocumentPositionViewModel position in servicePositions)
            {
                await Domain.Positions.RemoveElement(position.Domain);
                Positions.Remove(position);
            }
        }

        Domain.Contractor = mapper.Map<Contractor>(contractor);
        Domain.DocumentType = enumDocumentType.WarehouseDocument;
    }

    /// <summary>
    /// Returns true unless the document is a warehouse document and the position is a service. In
    /// that one case it shows a message and returns false.
    /// </summary>
    private async Task<bool> CanAddPositionToCurrentDocument(SaleDocumentPositionViewModel position)
    {
        if (DocumentType != enumDocumentType.WarehouseDocument || !position.IsService)
        {
            return true;
        }

        await dialogMessageService.Message("Nie można dodać usługi do dokumentu WZ.");
        return false;
    }

    /// <summary>
    /// Attaches a contractor and brings the discounts in line with it. The previous contractor is
    /// kept so that its discount can be found on existing lines.
    /// </summary>
    public void AddContractorToSale(ContractorViewModel contractor)
    {
        var domainContractor = Domain.Contractor;
        Domain.Contractor = mapper.Map<Contractor>(contractor);
        // Is computed after the new contractor is assigned, so ContractorDiscount here refers to
        // the new contractor's discount.
        var containsDiscount = currentCompanyService.IncludeContractorDiscountPercentage && ContractorDiscount is not null;

        // Uses the NIP when it is non-empty and does not start with 'P'; otherwise it uses the
        // PESEL.
        ContractorIdentifier = !string.IsNullOrEmpty(contractor.NIP) && !contractor.NIP.StartsWith('P') ? contractor.NIP : contractor.Pesel!;
        if (string.IsNullOrEmpty(ClientCardNumber))
        {
            ClientCardNumber = contractor.CardNumber!;
        }

        // A non-zero discount is applied only to lines without a discount, and the method returns
        // so the removal branch below cannot run.
        if (containsDiscount && ContractorDiscount != 0)
        {
            var positionsWithoutDiscount = Positions.Where(x => !x.Discount).ToList();
            positionsWithoutDiscount.ForEach(x => x.Discount = true);
            positionsWithoutDiscount.ForEach(x => x.DiscountValuePercent = ContractorDiscount.Value);
            return;
        }

        // A new contractor with a zero discount removes discounts equal to the previous
        // contractor's percentage. If the previous contractor had 5%, lines at 5% are cleared,
        // including ones set to 5% by hand, while lines at 10% stay.
        if (containsDiscount && ContractorDiscount == 0)
        {
            var positionsWithDiscount = Positions.Where(x => x.DiscountValuePercent == domainContractor?.Discount).ToList();
            positionsWithDiscount.ForEach(x => x.DiscountValuePercent = 0);
            positionsWithDiscount.ForEach(x => x.Discount = false);

            if (NewPositionDiscount == ContractorDiscount.Value)
            {
                NewPositionDiscount = 0;
            }
        }
    }

    /// <summary>
    /// Overwrites any card number already set.
    /// </summary>
    public void AddClientCard(string cardNumber)
    {
        ClientCardNumber = cardNumber;
    }

    /// <summary>
    /// Detaches the contractor and returns to a plain receipt. The discount cleanup has to run
    /// before the contractor is set to null, because it reads ContractorDiscount from that
    /// contractor.
    /// </summary>
    public void ClearNIP()
    {
        if (currentCompanyService.IncludeContractorDiscountPercentage && Domain.Contractor is not null && ContractorDiscount.HasValue)
        {
            // Clears every line whose percentage equals the contractor discount, whether that
            // discount came from the contractor or was entered by hand.
            var positionsWithContractorDiscount = Positions.Where(x => x.DiscountValuePercent == ContractorDiscount.Value).ToList();
            positionsWithContractorDiscount.ForEach(x => x.DiscountValuePercent = 0);
            positionsWithContractorDiscount.ForEach(x => x.Discount = false);

            if (NewPositionDiscount == ContractorDiscount.Value)
            {
                NewPositionDiscount = 0;
            }
        }

        ContractorIdentifier = null;
        Domain.Contractor = null;
        // Also turns an invoice or warehouse document back into a receipt. The client card number
        // is kept.
        Domain.DocumentType = enumDocumentType.Receipt;
    }

    public void ClearClientCard()
    {
        ClientCardNumber = null;
    }

    /// <summary>
    /// Suggests an invoice only for a receipt that has a contractor identifier and a gross value
    /// strictly above 450. A value of 450.00 gives false, and 450.01 gives true.
    /// </summary>
    public bool ShouldChangeToInvoice()
    {
        return ContractorIdentifier is not null && DocumentType == enumDocumentType.Receipt && ValueGross > 450M;
    }

    /// <summary>
    /// Names the payment form after the single largest payment, and when values tie, the first one
    /// in list order wins. With cash 20 and card 80 it returns the card label. It returns null when
    /// there are no payments or the type is not handled.
    /// </summary>
    public string GetPaymentFormName()
    {
        if (Domain.Payments == null || Domain.Payments.Count == 0)
        {
            return null;
        }

        var maxValue = Domain.Payments.Max(x => x.PaymentValue);
        var maxPayment = Domain.Payments.FirstOrDefault(x => x.PaymentValue == maxValue);

        if (maxPayment == null)
        {
            return null;
        }

        if (maxPayment.PaymentType == PaymentType.Cash)
        {
            return "gotówka";
        }

        if (maxPayment.PaymentType == PaymentType.Card)
        {
            return "karta";
        }

        if (maxPayment.PaymentType == PaymentType.Other)
        {
            // Looks up the additional payment method by id among the company's methods, and falls
            // back to a generic label when no method matches.
            return currentCompanyService.AdditionalPaymentMethods
                .FirstOrDefault(x => x.Id == maxPayment.AdditionalPaymentMethodId)?.Name ?? "Pozostałe";
        }

        return null;
    }

    /// <summary>
    /// Returns true when no check is needed, which is when there are no VAT NP lines or the company
    /// setting is not WarningOption. Otherwise it asks: cancelling gives null and accepting gives
    /// false.
    /// </summary>
    public async Task<bool?> AskWhetherToPrintInvoiceAsync()
    {
        if (!HasVatNpPositions || currentCompanyService.VatNpSettings != NonVatPositionSettings.WarningOption)
        {
            return true;
        }

        var answer = await dialogMessageService.ShowQuestionDialog(
            Components.Dialogs.CustomizableDialogType.Warning,
            "Nie można wydrukować faktury z pozycją ze stawką VAT NP.",
            "Wystawienie faktury",
            "Wystaw bez drukowania",
            "Nie wystawiaj",
            "Czy wystawić fakturę bez wydruku?"
        );

        return answer.Canceled ? null : false;
    }

    /// <summary>
    /// Unsubscribes before disposing, so the disposed document cannot raise events into this view
    /// model. It also drops Positions, which PrepareViewModel then rebuilds.
    /// </summary>
    private void Disown()
    {
        Domain.ReceiptChanged -= DomainChanged;
        Domain.Dispose();
        Domain = null!;

        Positions = null!;
    }

    /// <summary>
    /// Serves both as the ReceiptChanged handler and as a direct refresh call inside this class.
    /// </summary>
    private void DomainChanged()
    {
        ViewModelStateChanged?.Invoke();
    }

    /// <summary>
    /// Returns null when the inventory query fails. It returns false only when the company asks to
    /// be told about out-of-stock products and the default warehouse's ForSale is exactly zero.
    /// Every other case returns true, including a negative ForSale such as -2.
    /// </summary>
    private async Task<bool?> VerifyIsProductOnStock(int productId)
    {
        var result = await mediator.Send(new RetrieveProductInventoryStateQuery(productId));
        if (!result.IsSuccess)
        {
            return null;
        }

        // With InformAboutOutOfStockProduct turned off, this always returns true, so no
        // out-of-stock warning is shown.
        return currentCompanyService.InformAboutOutOfStockProduct && result.Data.DefaultWarehouse.ForSale == decimal.Zero ? false : true;
    }

    private async Task VerifyCustomerAgeAsk(bool isProductForAdultsOnly)
    {
        // Shows nothing when age is already verified or the product is not adult-only. The callers
        // then decide using IsAgeVerified.
        if (!IsAgeVerified && isProductForAdultsOnly)
        {
            var dialogResult = await dialogMessageService.ShowQuestionDialog(
                Components.Dialogs.CustomizableDialogType.Warning,
                "Wybrano towar dla osób powyżej 18 roku życia. Czy osoba urodziła się przed " + DateTime.Now.AddYears(-18).ToString("yyyy-MM-dd") + "?",
                "Potwierdź wiek klienta",
                "Tak",
                "Nie",
                string.Empty);

            // Only a non-null, non-cancelled result counts as a confirmation. Otherwise the flag
            // stays false and the calling add method returns without adding the product.
            if (dialogResult is not null && !dialogResult.Canceled)
            {
                IsAgeVerified = true;
            }
        }
    }
}
