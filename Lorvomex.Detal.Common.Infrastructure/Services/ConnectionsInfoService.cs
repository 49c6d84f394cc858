/*
 * Tracks the connection state of four links, the server API, fiscal printer, payment terminal and
 * scale, each held in its own ConnectionInfo and handed out through IConnectionsInfo. After log-on
 * a timer polls all four every 10 seconds in that fixed order, and log-off or moving to the
 * background stops it. Payment and printer service events and the printer configuration
 * notification update single entries between polls. Subscribers learn of changes through
 * OnStateChanged, which is raised only while the application is active. The isDisposed flag, set
 * once by either dispose method, makes the handlers and any refresh in progress give up.
 */
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Abstractions.Models;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.Infrastructure.Interfaces;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Device = zaltelin.Fiscalization.Abstractions.Models.Device;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class ConnectionsInfoService : IConnectionsInfo, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Raised on the thread that did the update: a thread-pool thread for timer ticks, or
        /// whichever thread raised the service event or notification.
        /// </summary>
        public event StateChanged? OnStateChanged;

        private readonly IMediator mediator;
        private readonly ILogger<ConnectionsInfoService> logger;
        private readonly ICurrentCompanyService currentCompanyService;
        private readonly IFiscalPrinterService printerService;
        private readonly IPaymentService paymentService;
        private readonly IDetalScaleService scaleService;
        private readonly IScaleConfigurationService scaleConfigurationService;
        private readonly zaltelin.Scale.Services.ISerialConnectionFactory serialConnectionFactory;
        private readonly IApplicationLifecycleService applicationLifecycleService;
        private readonly IEventBus eventBus;
        /// <summary>
        /// The callback-only constructor leaves the timer stopped; it first fires when
        /// ChangeRefreshTimer is given finite times, on log-on or on resume.
        /// </summary>
        private readonly System.Threading.Timer refreshTimer;
        /// <summary>
        /// Set for the whole of Refresh; a tick that arrives while a slower refresh is still
        /// running sees it in CanRefresh and returns instead of overlapping.
        /// </summary>
        private bool isRefreshing;
        /// <summary>
        /// An int rather than a bool so BeginDispose can flip it atomically with
        /// Interlocked.Exchange; 0 means live and 1 disposed, and it is always read with
        /// Volatile.Read.
        /// </summary>
        private int isDisposed;

        private readonly ConnectionInfo webAPI = new();
        /// <summary>
        /// Callers get the same instance the refresh methods mutate, so every read reflects the
        /// latest poll or event.
        /// </summary>
        IConnectionInfo IConnectionsInfo.WebAPI => webAPI;

        private readonly ConnectionInfo printer = new();
        IConnectionInfo IConnectionsInfo.Printer => printer;

        private readonly ConnectionInfo pos = new();
        IConnectionInfo IConnectionsInfo.POS => pos;

        private readonly ConnectionInfo scale = new();
        IConnectionInfo IConnectionsInfo.Scale => scale;

        public ConnectionsInfoService(IMediator mediator, ILogger<ConnectionsInfoService> logger, ICurrentCompanyService currentCompanyService, IFiscalPrinterService printerService, IPaymentService paymentService, IDetalScaleService scaleService, IScaleConfigurationService scaleConfigurationService, zaltelin.Scale.Services.ISerialConnectionFactory serialConnectionFactory, IApplicationLifecycleService applicationLifecycleService, IEventBus eventBus)
        {
            this.mediator = mediator;
            this.logger = logger;
            this.currentCompanyService = currentCompanyService;
            this.printerService = printerService;
            this.paymentService = paymentService;
            this.scaleService = scaleService;
            this.scaleConfigurationService = scaleConfigurationService;
            this.serialConnectionFactory = serialConnectionFactory;
            this.applicationLifecycleService = applicationLifecycleService;
            this.eventBus = eventBus;

            refreshTimer = new System.Threading.Timer(obj =>
            {
                // Blocks a thread-pool thread until the refresh finishes; Refresh logs failures
                // inside its own try, so a failed check does not surface here.
                Refresh().Wait();
            });

            // Placeholder details for three entries; Info shows details only for a configured and
            // connected entry, and the refresh methods overwrite them.
            webAPI.DetailsInfo = printer.DetailsInfo = pos.DetailsInfo = "Brak konfiguracji";

            this.currentCompanyService.OnLoggedOn += CurrentCompanyService_OnLoggedOn;
            this.currentCompanyService.OnLoggedOff += CurrentCompanyService_OnLoggedOff;
            this.applicationLifecycleService.ActiveChanged += ApplicationLifecycleService_ActiveChanged;
            this.paymentService.OnConnectionStateChanged += PaymentService_OnConnectionStateChanged;
            this.printerService.OnConnectionStateChanged += PrinterService_OnConnectionStateChanged;
            this.eventBus.Register<FiscalPrinterConfigurationChangedNotification>(PrinterConfigurationChanged);
        }

        /// <summary>
        /// Performs one poll. It checks the API, printer, terminal and scale in sequence, stops
        /// between steps if the service was disposed or the app went to the background, and raises
        /// OnStateChanged only when some Connected flag differs from its value at the start. For
        /// example, if only the ping time moves from 40ms to 55ms, subscribers are not notified.
        /// </summary>
        private async Task Refresh()
        {
            if (!CanRefresh())
            {
                return;
            }

            try
            {
                isRefreshing = true;
                var oldWebAPIConnected = webAPI.Connected;
                var oldPrinterConnected = printer.Connected;
                var oldPosConnected = pos.Connected;
                var oldScaleConnected = scale.Connected;

                await refreshApi();
                // An early return skips the remaining checks and the change notification; the
                // finally still clears isRefreshing so the next tick can run.
                if (!CanContinueRefresh())
                {
                    return;
                }
                await refreshPrinter();
                if (!CanContinueRefresh())
                {
                    return;
                }
                await refreshPos();
                if (!CanContinueRefresh())
                {
                    return;
                }

                await refreshScale();

                if (applicationLifecycleService.IsActive
                    && (webAPI.Connected != oldWebAPIConnected || printer.Connected != oldPrinterConnected || pos.Connected != oldPosConnected || scale.Connected != oldScaleConnected))
                {
                    OnStateChanged?.Invoke();
                }
            }
            catch (Exception ex)
            {
                // Each check method catches its own exceptions; an exception from an
                // OnStateChanged subscriber also ends up here and is logged instead of reaching
                // the timer thread.
                logger.LogError(ex, "Wystąpił błąd podczas wykonywania odświeżenia w ConnectionsInfoService");
            }
            finally
            {
                isRefreshing = false;
            }
        }

        /// <summary>
        /// A tick goes ahead only when the service is not disposed, the app is in the foreground,
        /// no refresh is running and a user is logged on.
        /// </summary>
        private bool CanRefresh()
        {
            return Volatile.Read(in isDisposed) == 0
                && applicationLifecycleService.IsActive
                && !isRefreshing
                && currentCompanyService.LoggedOn;
        }

        /// <summary>
        /// Between steps only disposal and foreground state are rechecked, not log-on or the
        /// refreshing flag.
        /// </summary>
        private bool CanContinueRefresh()
        {
            return Volatile.Read(in isDisposed) == 0
                && applicationLifecycleService.IsActive;
        }

        /// <summary>
        /// Does nothing until CheckAndInitializeScale has marked the scale configured. A closed
        /// port counts as disconnected without calling ValidateConnection, and while disconnected,
        /// reinitialization is attempted on every tick without asking for port permission.
        /// </summary>
        private async Task refreshScale()
        {
            try
            {
                if (scale.Configured)
                {
                    scale.Connected = scaleService.IsOpen() && await scaleService.ValidateConnection();

                    if (!scale.Connected)
                    {
                        await CheckAndInitializeScale();
                    }
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas weryfikacji stanu wagi");
                scale.Connected = false;
            }
        }


        /// <summary>
        /// The configured flag is re-read on every poll. State is computed before and after
        /// InitializeAsync, so an initialization that succeeds on this tick shows at once. When not
        /// configured, the details become an empty string and the entry is marked disconnected.
        /// </summary>
        private async Task refreshPos()
        {
            try
            {
                pos.Configured = await paymentService.CheckIsConfigured();
                if (pos.Configured)
                {
                    UpdatePosConnectionState();
                    if (!paymentService.IsInitialized)
                        await paymentService.InitializeAsync();

                    UpdatePosConnectionState();
                }
                else
                {
                    pos.DetailsInfo = "";
                    pos.Connected = false;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas weryfikacji stanu terminala");
                pos.Connected = false;
            }
        }

        /// <summary>
        /// Connected needs both configuration and the payment service's own flag. The details carry
        /// the initialization-error text only for a configured but uninitialized terminal and are
        /// otherwise cleared.
        /// </summary>
        private void UpdatePosConnectionState()
        {
            pos.Connected = pos.Configured && paymentService.IsConnected;
            pos.DetailsInfo = pos.Configured && !paymentService.IsInitialized
                ? "błąd inicjalizacji"
                : null;
        }

        private void PaymentService_OnConnectionStateChanged()
        {
            // Fire-and-forget, so the payment service's event raiser is not blocked; the called
            // method catches and logs its own errors.
            _ = RefreshPosConnectionStateAsync();
        }

        private async Task RefreshPosConnectionStateAsync()
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            try
            {
                var configured = await paymentService.CheckIsConfigured();
                // Disposal may have happened during the await, so the flag is checked again before
                // touching state.
                if (Volatile.Read(in isDisposed) != 0)
                {
                    return;
                }

                pos.Configured = configured;
                UpdatePosConnectionState();

                if (applicationLifecycleService.IsActive)
                {
                    // Unlike a timer refresh, this notifies even when nothing changed.
                    OnStateChanged?.Invoke();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas aktualizacji stanu terminala po zmianie połączenia");
            }
        }

        /// <summary>
        /// Runs synchronously on the thread that raised the printer event. Clearing the details
        /// drops the last device status text until the next refresh reads it again.
        /// </summary>
        private void PrinterService_OnConnectionStateChanged()
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            printer.Connected = printerService.IsConnected;
            printer.DetailsInfo = null;

            if (applicationLifecycleService.IsActive)
            {
                OnStateChanged?.Invoke();
            }
        }

        private Task PrinterConfigurationChanged(FiscalPrinterConfigurationChangedNotification notification)
        {
            // Registered as a Func<T, Task>, so EventBus awaits it while the notification is being
            // published.
            return RefreshPrinterStatusAsync();
        }

        private async Task RefreshPrinterStatusAsync()
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            await refreshPrinter();
            // The printer is re-checked even when no one is logged on, but subscribers are told
            // only while the service is live and the app is active.
            if (CanContinueRefresh())
            {
                OnStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Connected is true only for a non-null, successful main status, and that status's device
        /// status text becomes the details. A failed status leaves the previous details in place,
        /// which Info hides while disconnected. Not configured clears both the flag and the
        /// details.
        /// </summary>
        private async Task refreshPrinter()
        {
            try
            {
                printer.Configured = await printerService.CheckIsConfigured();

                if (printer.Configured)
                {
                    var status = await printerService.GetMainStatus();
                    if (status is not null && status.Succeded)
                    {
                        printer.Connected = true;
                        printer.DetailsInfo = status.Result.DeviceStatus.ToString();
                    }
                    else
                        printer.Connected = false;
                }
                else
                {
                    printer.Connected = false;
                    printer.DetailsInfo = null;
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas weryfikacji stanu drukarki");
                printer.Connected = false;
            }
        }

        /// <summary>
        /// Times one PingQuery round trip through MediatR; a 42 ms reply gives the details "ping
        /// 42ms". An unsuccessful response marks the API disconnected and keeps the old details,
        /// while an exception sets "ping -1ms". Configured is not touched here; only the log-on and
        /// log-off handlers set it.
        /// </summary>
        private async Task refreshApi()
        {
            try
            {
                var stopwatch = System.Diagnostics.Stopwatch.StartNew();
                var pingResponse = await mediator.Send(new PingQuery());
                stopwatch.Stop();

                if (!pingResponse.IsSuccess)
                {
                    webAPI.Connected = false;
                    return;
                }
                webAPI.DetailsInfo = $"ping {stopwatch.ElapsedMilliseconds}ms";
                webAPI.Connected = true;
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Błąd podczas weryfikacji stanu API");
                webAPI.DetailsInfo = "ping -1ms";
                webAPI.Connected = false;
            }
        }

        /// <summary>
        /// Stops polling first so no tick runs against connections being torn down, then marks
        /// every entry unconfigured and disconnected. Each disconnect sits in its own try, so a
        /// failure with one device is logged and does not prevent closing the others.
        /// </summary>
        private async Task CurrentCompanyService_OnLoggedOff()
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            ChangeRefreshTimer(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);

            webAPI.Connected = false;
            webAPI.Configured = false;

            printer.Configured = false;
            printer.Connected = false;

            try
            {
                await paymentService.Disconect();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd wylogwania z terminala");
            }
            pos.Configured = false;
            pos.Connected = false;

            scale.Connected = false;
            scale.Configured = false;
            try
            {
                if (scaleService.IsOpen())
                {
                    scaleService?.Close();
                }
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd wylogwania z wagi");
            }


            try
            {
                printerService.Disconnect();
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd podczas zamykania połączenia z drukarką");
            }

            if (applicationLifecycleService.IsActive)
            {
                OnStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// A saved configuration still on the Fake model but with port, baud rate and connection
        /// parameters all filled in is switched to Fawag_2048P and saved before use. A missing,
        /// Fake or incomplete configuration returns without changing the scale entry. Otherwise the
        /// entry is marked configured, any open port is closed with errors ignored, and the driver
        /// is reinitialized and validated. Port permission is requested only when requestPermission
        /// is true, as on log-on; a refusal leaves the scale disconnected with a permission
        /// message.
        /// </summary>
        private async Task CheckAndInitializeScale(bool requestPermission = false)
        {
            var config = await scaleConfigurationService.GetScaleConfigurationAsync();

            if (config is not null && config.Model == ScaleSettingsModel.ScaleModelType.Fake
                && !string.IsNullOrEmpty(config.Port)
                && config.ConnectionParameters.HasValue
                && config.BaudRate.HasValue)
            {
                config.Model = ScaleSettingsModel.ScaleModelType.Fawag_2048P;
                await scaleConfigurationService.SaveScaleConfigurationAsync(config);
            }

            if (config is null || config.Model == ScaleSettingsModel.ScaleModelType.Fake
                || string.IsNullOrEmpty(config.Port)
                || !config.ConnectionParameters.HasValue
                || !config.BaudRate.HasValue)
            {
                return;
            }

            scale.Configured = true;

            try
            {
                if (scaleService.IsOpen())
                {
                    scaleService.Close();
                }
            }
            catch
            {
            }

            if (requestPermission && !await serialConnectionFactory.RequestPermissionAsync(config.Port))
            {
                scale.Connected = false;
                scale.DetailsInfo = "brak uprawnień do urządzenia";
                return;
            }

            // The stored numeric settings are cast straight to the scale library's enums. A model
            // the driver wrapper does not support throws from Initialize, and that exception is
            // caught by the caller.
            scale.Connected = scaleService.Initialize(config.Model, config.Port, (zaltelin.Scale.BaudRate)config.BaudRate.Value, (zaltelin.Scale.ConnectionParameters)config.ConnectionParameters.Value)
                && await scaleService.ValidateConnection();
        }

        /// <summary>
        /// The API shows as connected with a pending-ping message until the first tick, three
        /// seconds later, measures it. The device steps share one try, so an exception in an
        /// earlier step skips the later ones. The timer starts only in the foreground; after a
        /// log-on in the background, ActiveChanged starts it once the app becomes active.
        /// </summary>
        private async Task CurrentCompanyService_OnLoggedOn()
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            webAPI.Configured = true;
            webAPI.Connected = true;
            webAPI.DetailsInfo = "sprawdzanie ping";

            try
            {
                await RefreshPrinterStatusAsync();
                pos.Configured = await paymentService.CheckIsConfigured();
                // InitializeAsync runs whether or not CheckIsConfigured returned true.
                await paymentService.InitializeAsync();
                await CheckAndInitializeScale(true);
            }
            catch (Exception ex)
            {
                logger.LogError(ex, "Wystąpił błąd logowania do systemu");
            }

            if (applicationLifecycleService.IsActive)
            {
                OnStateChanged?.Invoke();
                ChangeRefreshTimer(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// Going to the background stops polling. Returning resumes it after three seconds, but
        /// only if a user is logged on, so a log-off while in the background keeps it stopped.
        /// </summary>
        private void ApplicationLifecycleService_ActiveChanged(bool isActive)
        {
            if (Volatile.Read(in isDisposed) != 0)
            {
                return;
            }

            if (!isActive)
            {
                logger.LogInformation("Wstrzymanie odświeżania stanu połączeń na czas działania aplikacji w tle");
                ChangeRefreshTimer(System.Threading.Timeout.InfiniteTimeSpan, System.Threading.Timeout.InfiniteTimeSpan);
                return;
            }

            if (currentCompanyService.LoggedOn)
            {
                logger.LogInformation("Wznowienie odświeżania stanu połączeń po wybudzeniu aplikacji");
                ChangeRefreshTimer(TimeSpan.FromSeconds(3), TimeSpan.FromSeconds(10));
            }
        }

        /// <summary>
        /// An ObjectDisposedException is swallowed only when disposal has already begun, which
        /// covers a handler that passed its disposal check just before the timer was disposed; any
        /// other error propagates.
        /// </summary>
        private void ChangeRefreshTimer(TimeSpan dueTime, TimeSpan period)
        {
            try
            {
                refreshTimer.Change(dueTime, period);
            }
            catch (ObjectDisposedException) when (Volatile.Read(in isDisposed) != 0)
            {
            }
        }

        /// <summary>
        /// Dispose and DisposeAsync share BeginDispose, so whichever runs first does the cleanup
        /// and later calls of either return at once.
        /// </summary>
        public void Dispose()
        {
            if (!BeginDispose())
            {
                return;
            }

            refreshTimer.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            if (!BeginDispose())
            {
                return;
            }

            // Awaiting the timer's DisposeAsync waits for a tick that is already running, while
            // Dispose returns without waiting.
            await refreshTimer.DisposeAsync();
        }

        private bool BeginDispose()
        {
            // The atomic exchange lets only the first caller through. Handlers are detached here,
            // and events already in flight are stopped by their own isDisposed checks.
            if (Interlocked.Exchange(ref isDisposed, 1) != 0)
            {
                return false;
            }

            currentCompanyService.OnLoggedOn -= CurrentCompanyService_OnLoggedOn;
            currentCompanyService.OnLoggedOff -= CurrentCompanyService_OnLoggedOff;
            applicationLifecycleService.ActiveChanged -= ApplicationLifecycleService_ActiveChanged;
            paymentService.OnConnectionStateChanged -= PaymentService_OnConnectionStateChanged;
            printerService.OnConnectionStateChanged -= PrinterService_OnConnectionStateChanged;
            eventBus.UnRegister<FiscalPrinterConfigurationChangedNotification>(PrinterConfigurationChanged);
            return true;
        }
    }
}
