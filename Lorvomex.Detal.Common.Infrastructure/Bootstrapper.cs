/*
 * Registers this layer's services in the dependency injection container. AddInfrastructureLayer
 * applies the caller's options, then adds the memory cache, AutoMapper profiles from this
 * assembly, HTTP delegating handlers, two named HTTP clients and the application services with
 * their lifetimes. The same option flags decide both whether a logging handler is registered and
 * whether it is attached to the authorized client, so the two steps stay in step.
 * AddCommonEventBus separately sets up MediatR with a custom mediator and registers the event bus.
 */
using System;
using zaltelin.Fiscalization.Abstractions;
using zaltelin.Fiscalization.NovitusOnline;
using zaltelin.Fiscalization.PosnetOnline;
using zaltelin.Payments.Abstractions;
using zaltelin.Payments.Adyen;
using zaltelin.Payments.eService;
using zaltelin.Payments.PePUDP;
using zaltelin.Payments.PolCard;
using zaltelin.Scale;
using Microsoft.Extensions.DependencyInjection;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.Infrastructure.Middleware;
using Lorvomex.Detal.Common.Infrastructure.Services;
using Lorvomex.Detal.Client.Auth;
using System.Reflection;
using Lorvomex.Detal.Common.UI.Interfaces;
using static Lorvomex.Detal.Common.Infrastructure.Services.LabelPrinterService;
using Lorvomex.Detal.Common.UI.Services;

namespace Lorvomex.Detal.Common.Infrastructure;

public static class Bootstrapper {
	/// <summary>
	/// The callback runs once on a fresh options object before anything is registered, so every
	/// later flag check sees the caller's settings.
	/// </summary>
	public static IServiceCollection AddInfrastructureLayer(this IServiceCollection services, Action<InfrastructureOptions> options) {
		if (services is null) {
			throw new ArgumentNullException(nameof(services));
			}

		var op = new InfrastructureOptions();
		options(op);

		services.AddMemoryCache();

		services.AddAutoMapper(Assembly.GetExecutingAssembly());

		// Dependency injection for HTTP request logging and response logging.

		services.AddScoped<ReqIdHandler>();

		// Registration here and attachment in the handler builder below check the same flag; if
		// only the attachment ran, GetRequiredService would throw when the client is built.
		if(op.AddHttpRequestLogging) {
			services.AddScoped<HttpRequestLoggingHandler>();
			}

		if(op.AddHttpResponseLogging) {
			services.AddScoped<HttpResponseLoggingHandler>();
			}

		// Adds the named HTTP client that injects authorization header from current token.
		// It also injects additional HTTP handlers for response logging.
		services
			.AddAuthHttpClient()
			.ConfigureHttpMessageHandlerBuilder(x => {
				// The request id handler is added first in every case, so it sits outside the
				// optional logging handlers in the pipeline.
				x.AdditionalHandlers.Add(x.Services.GetRequiredService<ReqIdHandler>());
				if(op.AddHttpRequestLogging) {
					x.AdditionalHandlers.Add(x.Services.GetRequiredService<HttpRequestLoggingHandler>());
					}

				if(op.AddHttpResponseLogging) {
					x.AdditionalHandlers.Add(x.Services.GetRequiredService<HttpResponseLoggingHandler>());
					}

				})
			.ConfigureHttpClient((b, c) => {
				// The base address comes from the current company service, resolved from the
				// provider that builds this client rather than fixed at startup.
				var a = b.GetRequiredService<ICurrentCompanyService>();
				c.BaseAddress = a.APIUri;
				});

		// Adds the named HTTP client without any authentication attempts - to be used where credential server responses
		// are requested.
		services
			.AddPublicHttpClient()
			.ConfigureHttpClient((b, c) => {
				// Same base address source as the authorized client, so both clients target one
				// API.
				var a = b.GetRequiredService<ICurrentCompanyService>();
				c.BaseAddress = a.APIUri;
				});

		services.AddScoped<IApplicationInfoService, ApplicationInfoService>();
		services.AddSingleton<IApplicationLifecycleService, ApplicationLifecycleService>();
		services.AddScoped<IConnectionsInfo, ConnectionsInfoService>();
		services.AddScoped<IReceiptQueueService, ReceiptQueueService>();
		services.AddTransient<ClientLogBundleService>();
		services.AddTransient<ITerminalConfigurationService, TerminalConfigurationService>();
		services.AddTransient<IFiscalPrinterConfigurationService, FiscalPrinterConfigurationService>();
		services.AddTransient<ILabelPrinterConfigurationService, LabelPrinterConfigurationService>();
		services.AddTransient<IScaleConfigurationService, ScaleConfigurationService>();
		services.AddScoped<IPaymentService, PaymentService>();
		services.AddScoped<ICacheService, CacheService>();
		services.AddSingleton<ITranslator, Translator>();
		services.AddSingleton<ITranslation, IssueTokenTranslation>();
		services.AddSingleton<IUserSettings, UserSettings>();
		services.AddSingleton<IDetalScaleService, DetalScaleService>();
		services.AddSingleton<ICurrentUserPermission, CurrentUserPermission>();
		services.AddSingleton<ILabelPrinterService, LabelPrinterService>();
		services.AddSingleton<IZplPrepareService, ZplPrepareService>();
		services.AddSingleton<IZplPrintService, ZplPrintService>();

		return services;
		}

	/// <summary>
	/// EventBusMediator replaces MediatR's default mediator, and handlers are discovered in this
	/// assembly.
	/// </summary>
	public static IServiceCollection AddCommonEventBus(this IServiceCollection services) {
		services.AddMediatR(opt => {
			opt.MediatorImplementationType = typeof(EventBusMediator);
			opt.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
		});
		services.AddSingleton<IEventBus, EventBus>();

		return services;
	}

	/// <summary>
	/// Both flags default to false, so neither logging handler is registered or attached unless the
	/// callback sets it.
	/// </summary>
	public class InfrastructureOptions {
		public bool AddHttpRequestLogging { get; set; } // Adds HTTP request logging services.

		public bool AddHttpResponseLogging { get; set; } // Adds HTTP response logging services.
		}
	}
