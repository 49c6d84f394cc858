/*
 * Registers the common UI layer's services in a dependency injection container through the
 * AddCommonUI extension method. AddCommonUI adds the layout view model, the company wizard
 * validator, MudBlazor services and the style supplier. It then calls the private AddServices for
 * scale, printer, state, navigation, input and dialog services, and finally registers AutoMapper
 * with this assembly's profiles. Shared state and device factories are singletons, input-related
 * services are scoped, and the rest are transient, created anew on each request.
 */
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Scale;
using zaltelin.Scale.Services;
using Microsoft.Extensions.DependencyInjection;
using MudBlazor.Services;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Common.UI.Components.AddCompanyWizard;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Common.UI.Mappers;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Common.UI.ViewModels;
using System.Reflection;

namespace Lorvomex.Detal.Common.UI
{
    public static class Bootstrapper
    {
        public static IServiceCollection AddCommonUI(this IServiceCollection services)
        {
            services.AddTransient<MainLayoutViewModel>();
            services.AddTransient<CompanyWizzardModelValidator>();
            services.AddMudServices();
            services.AddSingleton<IWebApplicationStyleSupplier, WebApplicationStyleSupplier>();
            services.AddServices();
            // AutoMapper scans this assembly for Profile subclasses, so map profiles compiled into
            // it are picked up without being listed here.
            services.AddAutoMapper(Assembly.GetExecutingAssembly());
            return services;
        }

        private static IServiceCollection AddServices(this IServiceCollection services)
        {
            services.AddSingleton<ISerialConnectionFactory, SystemSerialConnectionFactory>();
            // Both scales share IScaleService under different keys, so consumers must ask for the
            // keyed service by name; an unkeyed IScaleService request does not return them.
            services.AddKeyedSingleton<IScaleService, FawagScaleService>("Fawag");
            services.AddKeyedSingleton<IScaleService, ElzabScaleService>("Elzab");

            services.AddSingleton<ICurrentCompanyService, CurrentCompanyService>();
            services.AddSingleton<IFiscalPrinterService, FiscalPrinterService>();
            services.AddSingleton<IApplicationState, ApplicationState>();
            services.AddSingleton<INavigationService, NavigationService>();

            services.AddScoped<IKeyboardsService, KeyboardsService>();
            services.AddScoped<IOSKService, OSKService>();
            services.AddScoped<IBarcodeScannerService, BarcodeScannerService>();
            services.AddScoped<IAdditionalPaymentPicker, AdditionalPaymentPicker>();
            services.AddScoped<IWaiterService, WaiterService>();

            services.AddTransient<IDialogMessageService, DialogMessageService>();

            services.AddTransient<ICombinedPaymentService, CombinedPaymentService>();
            services.AddTransient<ICardScannerDialogService, CardScannerDialogService>();
            services.AddTransient<IProductViewModelMapper, ProductViewModelMapper>();
            services.AddTransient<IWorkstationConfigurationService, WorkstationConfigurationService>();

            services.AddTransient<IVerifySignatureAsk, VerifySignatureAsk>();
            return services;
        }
    }
}
