/*
 * Manages one card-payment terminal connection for the point of sale. It reads the terminal
 * configuration, picks a connection type (Eft30Pol, EService, Adyen or PolCardUdp) from the
 * configured protocol and opens it. Sales, refunds, daily reports and last-transaction checks then
 * run through the shared terminalService. A one-slot semaphore serialises the lifecycle work:
 * initialise, disconnect, lease refresh, reconnect and dispose. A timer re-checks the link while
 * the application is active and no transaction runs. The flags IsInitialized, IsConnected and
 * IsTerminalWithPrinter are shared by every operation. For the Adyen model, every request first
 * gets a fresh service id that is stored through a mediator command before the request is sent.
 */
using Adyen.Model;
using AutoMapper;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Payments.Abstractions.Enums;
using zaltelin.Payments.Abstractions.Interfaces;
using zaltelin.Payments.Abstractions.Models;
using zaltelin.Payments.Adyen;
using zaltelin.Payments.Adyen.Enums;
using zaltelin.Payments.Adyen.Mappers;
using zaltelin.Payments.Adyen.Models;
using zaltelin.Payments.Adyen.Services;
using zaltelin.Payments.Adyen.Wrappers;
using zaltelin.Payments.eService;
using zaltelin.Payments.eService.Services;
using zaltelin.Payments.PePUDP;
using zaltelin.Payments.PePUDP.Services;
using zaltelin.Payments.PolCard;
using zaltelin.Payments.PolCard.Mappers;
using zaltelin.Payments.PolCard.Models;
using zaltelin.Payments.PolCard.Services;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Client.Auth.Services;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Interfaces;
using Lorvomex.Detal.Server.Application.Features.Payments.Commands;
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using zaltelin.Payments.eService.Models;
using System.Net.Sockets;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    /// <summary>
    /// Holds at most one live ITerminalConnection at a time in terminalService. The sale, refund,
    /// report and status methods throw NotInitializedException until InitializeAsync has succeeded.
    /// In demo mode the sale, refund and report methods instead return success without contacting
    /// the terminal. Transactions themselves do not take _terminalLifecycleLock. Only the reconnect
    /// after a PolCardUdp transaction does.
    /// </summary>
    public class PaymentService : IPaymentService, IDisposable, IAsyncDisposable
    {
        /// <summary>
        /// Raised by InitializeAsync, Disconect, RefreshTerminalLease and ReconnectTerminalAsync
        /// when they finish, after the lock is released. RefreshTerminalLease also raises it once
        /// while still holding the lock. A handler that waits synchronously on one of those methods
        /// at that point would block on the semaphore. Dispose and DisposeAsync do not raise it.
        /// </summary>
        public event StateChanged? OnConnectionStateChanged;
        private readonly ILogger<PaymentService> _logger;
        /// <summary>
        /// Drives RefreshTerminalLease. It starts disarmed and is armed only when a connection is
        /// initialised and the application is active. ActiveChanged, failed reconnects and disposal
        /// stop it again.
        /// </summary>
        private Timer _refreshLeaseTimer;
        /// <summary>
        /// Zero while the service is alive. BeginDispose sets it to 1 exactly once through
        /// Interlocked.Exchange. Methods that must stop after disposal read it with Volatile.Read.
        /// </summary>
        private int _isDisposed;
        private readonly ITerminalConfigurationService _configurationService;
        private readonly IMediator _mediator;
        private readonly IMapper mapper;
        private readonly IServiceProvider serviceProvider;
        private readonly ICurrentCompanyService currentCompanyService;
        private readonly IFiscalPrinterService fiscalPrinterService;
        private readonly IApplicationInfoService applicationInfoService;
        private readonly IUserPermissionManager userPermissionManager;
        private readonly IApplicationLifecycleService applicationLifecycleService;
        /// <summary>
        /// Wrapped in a new TerminalConnectionLogger for every connection created, so each
        /// connection type logs through the same category.
        /// </summary>
        private ILogger<ITerminalConnection> terminalConnectionLogger;
        /// <summary>
        /// Reloaded on every initialisation and kept afterwards. The transaction methods read
        /// Timeout and IsTerminalWithPrinter from it, and SaveServiceId reads TerminalName.
        /// CheckIsConfigured loads its own copy and leaves this field untouched.
        /// </summary>
        private POSSettingsModel config;
        /// <summary>
        /// Per-transaction guard that lets the EService seller copy print only once. It is reset to
        /// false when a sale or refund starts, and again when the terminal reports
        /// SignVerificationFailed.
        /// </summary>
        private bool IsSignVerified;

        /// <summary>
        /// Set for the duration of sale, refund, report and status calls, and cleared in their
        /// finally blocks. While it is set, RefreshTerminalLease returns at once, so lease checks
        /// do not talk to a terminal in the middle of a transaction.
        /// </summary>
        private bool isInTransaction;
        /// <summary>
        /// Lifecycle lock with a single slot. InitializeAsync, Disconect, Dispose and DisposeAsync
        /// wait for it. RefreshTerminalLease only tries it without waiting, and
        /// ReconnectTerminalAsync waits for it after a PolCardUdp transaction.
        /// </summary>
        private readonly SemaphoreSlim _terminalLifecycleLock = new(1, 1);

        /// <summary>
        /// Null whenever the service is not initialised. Failed initialisation, disconnect and
        /// disposal all close the connection, dispose it and then clear this field.
        /// </summary>
        public ITerminalConnection? terminalService { get; private set; } = null!;
        public bool IsInitialized { get; private set; } = false;
        public bool IsConnected { get; private set; } = false;
        /// <summary>
        /// Null until it is learned. Each initialisation and each disconnect resets it. EService
        /// sets it from the first PrintingIndicator it sees, and Adyen sets it to the inverse of
        /// config.IsTerminalWithPrinter after every sale or refund.
        /// </summary>
        public bool? IsTerminalWithPrinter { get; private set; }
        /// <summary>
        /// Chosen by GetInitialTermialModel during initialisation. Disconect does not reset it, so
        /// it still names the last model after a disconnect.
        /// </summary>
        public POSSettingsModel.TerminalModelType TerminalModel { get; private set; }

        public PaymentService(ITerminalConfigurationService terminalConfigurationService, ILogger<PaymentService> logger, ILogger<ITerminalConnection> terminalConnectionLogger, IMediator mediator, IMapper mapper, IServiceProvider serviceProvider, ICurrentCompanyService currentCompanyService, IFiscalPrinterService fiscalPrinterService, IApplicationInfoService applicationInfoService, IUserPermissionManager userPermissionManager, IApplicationLifecycleService applicationLifecycleService)
        {
            _logger = logger;
            _configurationService = terminalConfigurationService;
            _mediator = mediator;
            this.mapper = mapper;
            this.serviceProvider = serviceProvider;
            this.currentCompanyService = currentCompanyService;
            this.fiscalPrinterService = fiscalPrinterService;
            this.applicationInfoService = applicationInfoService;
            this.userPermissionManager = userPermissionManager;
            this.applicationLifecycleService = applicationLifecycleService;
            this.terminalConnectionLogger = terminalConnectionLogger;

            // The single-argument Timer constructor creates a timer that does not fire. Each tick
            // blocks a thread-pool thread until RefreshTerminalLease finishes. That method catches
            // its own exceptions inside the lock section.
            _refreshLeaseTimer = new(_ => { Task.WaitAll(RefreshTerminalLease()); });
            // Keeps the timer explicitly disarmed until InitializeCoreAsync decides to arm it.
            ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // BeginDispose removes this subscription, so the lifecycle service does not keep
            // calling a disposed instance.
            this.applicationLifecycleService.ActiveChanged += ApplicationLifecycleService_ActiveChanged;
        }

        /// <summary>
        /// Public entry for (re)initialisation. After disposal it changes nothing. The connection
        /// event is raised in every case, even after an early return or a failed initialisation, so
        /// listeners can re-read IsConnected and IsInitialized.
        /// </summary>
        public async Task InitializeAsync()
        {
            await _terminalLifecycleLock.WaitAsync();
            try
            {
                if (Volatile.Read(ref _isDisposed) != 0)
                    return;

                await InitializeCoreAsync();
            }
            finally
            {
                _terminalLifecycleLock.Release();
                OnConnectionStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Must run under _terminalLifecycleLock. It first tears down any existing connection and
        /// resets the flags. It then reloads the configuration, resolves the local interface
        /// address and builds the connection for the chosen model. Any exception is logged and
        /// leaves the service uninitialised with no connection, instead of propagating to
        /// InitializeAsync.
        /// </summary>
        private async Task InitializeCoreAsync()
        {
            try
            {
                // A tick would fail to take the lock anyway while initialisation holds it.
                // Stopping the timer here keeps it off until the new connection has proved itself.
                ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                await CloseAndDisposeTerminalAsync(terminalService);
                terminalService = null;
                IsConnected = false;
                IsInitialized = false;

                // Configuration is read fresh each time, so changed terminal settings take effect
                // on the next initialisation.
                config = await _configurationService.GetTerminalConfigurationAsync();

                // localIp stays null unless LocalInterfaceId parses as a Guid, the interface query
                // succeeds, and an interface with that id exists. Every model branch below treats
                // a null localIp as not connected.
                IPAddress? localIp = null;
                if (Guid.TryParse(config.LocalInterfaceId, out Guid localInterfaceGuid))
                {
                    var localInterfacesResult = await _mediator.Send(new RetrieveLocalInterfacesQuery());

                    if (localInterfacesResult.IsSuccess)
                    {
                        // FirstOrDefault yields null when no interface matches, so a removed
                        // network adapter also ends up as not connected.
                        localIp = localInterfacesResult.Data.FirstOrDefault(x => x.InterfaceID == localInterfaceGuid)?.IPAddress;
                    }
                }

                // A None model matches no branch below, so IsConnected stays false and the service
                // ends uninitialised.
                TerminalModel = GetInitialTermialModel(config);

                if (TerminalModel == POSSettingsModel.TerminalModelType.Eft30Pol)
                {
                    // The Eft30Pol connection is addressed by the local address and
                    // config.TerminalID, not by a terminal IP and port.
                    if (localIp != null)
                    {
                        var connection = new PepTerminalConnection(new PepTransactionContentService(), new PepMessageParseService(), new TerminalConnectionLogger(terminalConnectionLogger));

                        terminalService = connection;
                        IsConnected = await connection.InitializeAsync(localIp, config.TerminalID, true);
                    }
                    else
                    {
                        IsConnected = false;
                    }

                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    if (localIp != null)
                    {
                        // GetService returns null when no IVerifySignatureAsk is registered, and
                        // that null is passed on to the connection unchanged.
                        IVerifySignatureAsk? verifySignatureAsk = serviceProvider.GetService<IVerifySignatureAsk>();
                        var mapperService = new EServiceMessageParseService();
                        var content = new EServiceTransactionContentService();
                        var connection = new EServiceTerminalConnection(content, verifySignatureAsk, mapperService, new TerminalConnectionLogger(terminalConnectionLogger));

                        terminalService = connection;
                        _logger.LogInformation("Inicjalizacja eService: lokalny adres IP {LocalIp}, terminal {TerminalIp}:{TerminalPort}",
                                   localIp, config.TerminalIp, config.TerminalPort);
                        // IPAddress.Parse throws FormatException for a malformed TerminalIp. The
                        // outer catch turns that into an uninitialised service.
                        IsConnected = await connection.InitializeAsync(localIp, IPAddress.Parse(config.TerminalIp), config.TerminalPort);

                        // For EService an opened socket is not enough. The terminal must also
                        // answer two init packages, checked by VerifyEServiceConnectionAsync.
                        if (IsConnected)
                            IsConnected = await VerifyEServiceConnectionAsync();
                    }
                    else
                    {
                        IsConnected = false;
                    }

                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    // The Adyen branch also requires a resolved local interface, even though
                    // localIp is not passed to this connection.
                    if (localIp != null)
                    {
                        // AdyenTestMode on the current company selects the Test environment;
                        // otherwise Live is used.
                        Adyen.Model.Environment environment = currentCompanyService.AdyenTestMode ? Adyen.Model.Environment.Test : Adyen.Model.Environment.Live;

                        IAdyenHttpClientFactory? httpFactory = serviceProvider.GetService<IAdyenHttpClientFactory>();
                        var connection = new AdyenTerminalConnection(new AdyenLocalWrapper(applicationInfoService.ApplicationName, config.TerminalName), new AdyenMapper(), new TerminalConnectionLogger(terminalConnectionLogger), httpFactory);
                        terminalService = connection;

                        // GetLoginModel stores a new service id without a transaction guid before
                        // the login request uses it.
                        var loginModel = await this.GetLoginModel();

                        // config.Timeout is in seconds. For example, a value of 30 gives the
                        // connection a 30-second timeout.
                        IsConnected = await connection.InitializeAsync(IPAddress.Parse(config.TerminalIp), config.TerminalKeyName, config.TerminalKeyPassword, config.TerminalKeyVersion, loginModel,
                            GetAppInfo(), TimeSpan.FromSeconds(config.Timeout), environment);
                    }
                    else
                    {
                        IsConnected = false;
                    }

                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    if (localIp != null)
                    {
                        // The PolCard content service receives the ECR identification built by
                        // GetPolCardEcrInfo, including the build or file date.
                        var connection = new PolCardTerminalConnection(new PolCardMapper(), new PolCardTransactionContentService(GetPolCardEcrInfo()), new TerminalConnectionLogger(terminalConnectionLogger));
                        terminalService = connection;
                        IsConnected = await connection.InitializeAsync(localIp, IPAddress.Parse(config.TerminalIp), config.TerminalPort);
                    }
                    else
                    {
                        IsConnected = false;
                    }
                }

                // A different terminal may now be attached, so the printer flag is forgotten and
                // learned again from later terminal data.
                IsTerminalWithPrinter = null;
                // Initialised means connected at the end of setup. Later, IsConnected can change
                // on its own through RefreshTerminalLease while IsInitialized stays true.
                IsInitialized = IsConnected;

                // A connection that failed to come up is closed and released here, so no half-open
                // connection is kept in terminalService.
                if (!IsInitialized)
                {
                    await CloseAndDisposeTerminalAsync(terminalService);
                    terminalService = null;
                }

                // When the application is in the background, the timer stays off.
                // ApplicationLifecycleService_ActiveChanged arms it once the application becomes
                // active again.
                if (IsInitialized && applicationLifecycleService.IsActive)
                {
                    ChangeRefreshLeaseTimer(TimeSpan.FromSeconds(10), TimeSpan.FromSeconds(10));
                }
            }
            catch (Exception exc)
            {
                // Error path: reset the same state as a failed connection, stop the timer and
                // release whatever connection was created before the exception.
                IsConnected = false;
                IsInitialized = IsConnected;
                ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                await CloseAndDisposeTerminalAsync(terminalService);
                terminalService = null;
                _logger.LogError(exc, "Wystąpił błąd podczas inicjalizacji terminala płatniczego");
            }
        }

        /// <summary>
        /// Closes the current connection under the lock. Adyen first gets a stored service id for
        /// the close request. A TimeoutException while closing is ignored silently, and other
        /// errors are logged. Whatever happens, the connection is disposed, the flags are cleared,
        /// the lock is released and the event is raised. TerminalModel and config are kept.
        /// </summary>
        public async Task Disconect()
        {
            await _terminalLifecycleLock.WaitAsync();
            // The connection is captured after taking the lock, so the finally block disposes
            // exactly the instance it tried to close.
            var connection = terminalService;
            try
            {
                ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);

                if (connection is not null)
                {
                    if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                    {
                        var serviceId = GenerateAdyenServiceId();
                        await SaveServiceId(null, serviceId);
                        await connection.CloseAsync(serviceId);
                    }
                    else
                    {
                        await connection.CloseAsync();
                    }
                }
            }
            catch (TimeoutException)
            {
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Wystąpił błąd podczas rozłączania z terminalem płatniczym");
            }
            finally
            {
                DisposeTerminal(connection);
                // The field is cleared only if it still refers to the instance just disposed.
                if (terminalService == connection)
                    terminalService = null;
                IsConnected = false;
                IsInitialized = false;
                IsTerminalWithPrinter = null;
                _terminalLifecycleLock.Release();
                OnConnectionStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Timer callback that checks whether the terminal is still reachable. Each model has its
        /// own check. For every model except EService, a failed check triggers one
        /// re-initialisation attempt through SendInitPackageAsync. PolCardUdp gives up entirely
        /// when that also fails. Example: on PolCardUdp the test fails and the init package fails
        /// too, so IsInitialized becomes false and the timer stops. Later ticks return early until
        /// InitializeAsync runs again.
        /// </summary>
        public async Task RefreshTerminalLease()
        {
            // These are cheap checks outside the lock: a disposed service, the application in the
            // background, no connection, or a running transaction all skip this tick.
            if (Volatile.Read(ref _isDisposed) != 0 || !applicationLifecycleService.IsActive || !IsInitialized || isInTransaction)
                return;

            // WaitAsync(0) does not wait. If another lifecycle operation holds the lock, this tick
            // is dropped rather than queued behind it.
            if (!await _terminalLifecycleLock.WaitAsync(0))
                return;

            try
            {
                bool terminalAvailable;
                // Adyen's connection test carries a request service id, which is stored before it
                // is used like every other Adyen request.
                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    var serviceId = GenerateAdyenServiceId();
                    await SaveServiceId(null, serviceId);
                    terminalAvailable = await terminalService.TestConnectionAsync(serviceId);
                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    // EService is checked by sending two init packages instead of a plain
                    // connection test.
                    terminalAvailable = await VerifyEServiceConnectionAsync();
                }
                else
                {
                    terminalAvailable = await terminalService.TestConnectionAsync();
                }

                // A failed EService check is not retried here. IsConnected simply becomes false,
                // and the next tick checks again.
                if (!terminalAvailable && IsInitialized && TerminalModel != POSSettingsModel.TerminalModelType.EService)
                {
                    // For models other than PolCardUdp, listeners learn about the disconnect
                    // before the retry. For PolCardUdp, IsConnected changes only after the retry
                    // result is known.
                    if (TerminalModel != POSSettingsModel.TerminalModelType.PolCardUdp)
                    {
                        IsConnected = false;
                        OnConnectionStateChanged?.Invoke();
                    }

                    terminalAvailable = await terminalService.SendInitPackageAsync();
                    if (!terminalAvailable && TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                    {
                        IsInitialized = false;
                        ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                    }
                }

                // The outcome of the last check or retry becomes IsConnected. IsInitialized stays
                // true except in the PolCardUdp give-up case above.
                IsConnected = terminalAvailable;

            }
            catch (Exception exc)
            {

                // An exception marks the link as down but leaves IsInitialized and the timer
                // unchanged, so the next tick tries again.
                IsConnected = false;
                _logger.LogError(exc, "Błąd podczas odświeżania dzierżawy terminala");
            }
            finally
            {
                _terminalLifecycleLock.Release();
                OnConnectionStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Sends two init packages in a row, each limited to 10 seconds by WaitAsync. Both must
        /// return true and leave the connection in the Completed state. On a timeout it closes the
        /// connection and returns false. It leaves terminalService and IsInitialized for the caller
        /// to handle. Any other exception propagates to the catch in InitializeCoreAsync or
        /// RefreshTerminalLease.
        /// </summary>
        private async Task<bool> VerifyEServiceConnectionAsync()
        {
            try
            {
                var firstResult = await terminalService.SendInitPackageAsync().WaitAsync(TimeSpan.FromSeconds(10));
                // The second init package is sent only after the first succeeded with the state
                // Completed.
                if (!firstResult || terminalService.State != ConnectionState.Completed)
                    return false;

                return await terminalService.SendInitPackageAsync().WaitAsync(TimeSpan.FromSeconds(10)) &&
                    terminalService.State == ConnectionState.Completed;
            }
            catch (TimeoutException ex)
            {
                _logger.LogWarning(ex, "Terminal nie odpowiedział na sprawdzenie połączenia w protokole eService");
                await terminalService.CloseAsync();
                return false;
            }
        }

        /// <summary>
        /// Pauses lease checks while the application is in the background. When the application
        /// becomes active again, it resumes them if a connection is initialised. PolCardUdp is
        /// checked every 10 seconds, starting immediately. Other models are checked every 30
        /// seconds, with the first check after 30 seconds. The first arming in InitializeCoreAsync
        /// uses 10 seconds for every model.
        /// </summary>
        private void ApplicationLifecycleService_ActiveChanged(bool isActive)
        {
            if (Volatile.Read(ref _isDisposed) != 0)
                return;

            if (!isActive)
            {
                _logger.LogInformation("Wstrzymanie odświeżania dzierżawy terminala na czas działania aplikacji w tle");
                ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                return;
            }

            // An uninitialised service does not restart the timer. A later successful
            // InitializeAsync arms it.
            if (IsInitialized)
            {
                _logger.LogInformation("Wznowienie odświeżania dzierżawy terminala po wybudzeniu aplikacji");
                var refreshInterval = TimeSpan.FromSeconds(TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp ? 10 : 30);
                var dueTime = TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp ? TimeSpan.Zero : refreshInterval;
                ChangeRefreshLeaseTimer(dueTime, refreshInterval);
            }
        }

        /// <summary>
        /// Timer.Change throws ObjectDisposedException once the timer has been disposed. The filter
        /// swallows that only after disposal has begun, so the lifecycle methods can stop the timer
        /// without checking for a race with Dispose. In any other case the exception propagates.
        /// </summary>
        private void ChangeRefreshLeaseTimer(TimeSpan dueTime, TimeSpan period)
        {
            try
            {
                _refreshLeaseTimer.Change(dueTime, period);
            }
            catch (ObjectDisposedException) when (Volatile.Read(ref _isDisposed) != 0)
            {
            }
        }

        /// <summary>
        /// Synchronous disposal. Only the first call of Dispose or DisposeAsync does any work. The
        /// timer is stopped and disposed before the lock is taken. The method then blocks until any
        /// running lifecycle operation has finished and closes the connection by waiting on the
        /// async close.
        /// </summary>
        public void Dispose()
        {
            if (!BeginDispose())
                return;

            ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // A tick already in progress may still run after this. RefreshTerminalLease checks
            // _isDisposed first and returns.
            _refreshLeaseTimer.Dispose();

            // Once this lock is held, later InitializeAsync calls see _isDisposed and return, and
            // ReconnectTerminalAsync returns false. Nothing can create a new connection after this
            // close.
            _terminalLifecycleLock.Wait();
            try
            {
                CloseAndDisposeTerminalAsync(terminalService).GetAwaiter().GetResult();
                terminalService = null;
                IsConnected = false;
                IsInitialized = false;
            }
            finally
            {
                _terminalLifecycleLock.Release();
            }
        }

        /// <summary>
        /// Asynchronous counterpart of Dispose with the same order of steps, awaiting the timer
        /// disposal, the lock and the close instead of blocking.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            if (!BeginDispose())
                return;

            ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            await _refreshLeaseTimer.DisposeAsync();

            await _terminalLifecycleLock.WaitAsync();
            try
            {
                await CloseAndDisposeTerminalAsync(terminalService);
                terminalService = null;
                IsConnected = false;
                IsInitialized = false;
            }
            finally
            {
                _terminalLifecycleLock.Release();
            }
        }

        /// <summary>
        /// Interlocked.Exchange guarantees that only the first caller, across all threads, gets
        /// true and unsubscribes from ActiveChanged. Every later call returns false and does
        /// nothing.
        /// </summary>
        private bool BeginDispose()
        {
            if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
                return false;

            applicationLifecycleService.ActiveChanged -= ApplicationLifecycleService_ActiveChanged;
            return true;
        }

        /// <summary>
        /// Closes and then releases a connection. A null connection is a no-op. Close errors are
        /// logged and not rethrown, and disposal is attempted even when closing failed.
        /// </summary>
        private async Task CloseAndDisposeTerminalAsync(ITerminalConnection? connection)
        {
            if (connection is null)
                return;

            try
            {
                // ConfigureAwait(false) lets the rest of this method continue on a thread-pool
                // thread instead of the caller's context.
                await connection.CloseAsync().ConfigureAwait(false);
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Nie udało się zamknąć połączenia z terminalem płatniczym");
            }
            finally
            {
                DisposeTerminal(connection);
            }
        }

        /// <summary>
        /// Connections that do not implement IDisposable are skipped. A failing Dispose is logged
        /// so that teardown can go on.
        /// </summary>
        private void DisposeTerminal(ITerminalConnection? connection)
        {
            try
            {
                (connection as IDisposable)?.Dispose();
            }
            catch (Exception exc)
            {
                _logger.LogError(exc, "Nie udało się zwolnić połączenia z terminalem płatniczym");
            }
        }

        /// <summary>
        /// Runs one sale. The steps are: validate, short-circuit in demo mode, check initialisation
        /// and connection state, send the request, then wait for the terminal's final result while
        /// translating intermediate statuses into user messages. For Adyen, the service id is
        /// stored together with the transaction guid. PolCardUdp reconnects after every sale.
        /// isInTransaction stays set from start to finish, including on exceptions.
        /// </summary>
        public async Task<Application.Interfaces.PaymentResult> SendCardPaymentAsync(decimal ValueGross, bool isBlikPayment = false, CancellationToken cancellationToken = default, IProgress<PaymentStatusMessage>? msg = null)
        {
            isInTransaction = true;
            try
            {
                // The amount is checked before the demo shortcut, so even demo mode rejects 0.00
                // or any negative amount with ArgumentException.
                if (ValueGross <= 0.00M)
                    throw new ArgumentException("Kwota nie może być mniejsza lub równa 0");

                if (currentCompanyService.IsDemo == true)
                    return new Application.Interfaces.PaymentResult { Succedeed = true };

                if (!IsInitialized)
                    throw new NotInitializedException();

                msg?.Report(new PaymentStatusMessage { Message = "Wysyłanie żądania" });

                // An initialised connection can still be in a non-Completed state after a lease
                // check. In that state the request is refused before anything is sent.
                if (terminalService.State != ConnectionState.Completed)
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można przyjąć płatności.");

                // posData is built as manufacturer;application name;version, separated by
                // semicolons.
                string posData = $"{applicationInfoService.ManufacturerName};{applicationInfoService.ApplicationName};{applicationInfoService.ApplicationVersion}";
                Guid transactionGuid = Guid.NewGuid();

                string serviceId = string.Empty;

                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    serviceId = GenerateAdyenServiceId();
                    await SaveServiceId(transactionGuid, serviceId);
                }

                // isFiscalServerUsed is the inverse of the configured printer flag. A false return
                // means the request was not accepted and becomes a ConnectionException.
                if (!await terminalService.SendTransactionAsync(enumTransactionType.Sale, ValueGross, transactionId: transactionGuid.ToString(), posData: posData, requestServiceId: serviceId, isBlikPayment: isBlikPayment, isFiscalServerUsed: !config.IsTerminalWithPrinter))
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można przyjąć płatności.");

                msg?.Report(new PaymentStatusMessage { Message = "Trwa realizacja płatności" });
                // From here on msg is never null. A Progress with no handlers just discards the
                // reports, so the handler below can call Report without null checks.
                msg ??= new Progress<PaymentStatusMessage>();
                IsSignVerified = false;

                // Progress<T> posts ProgressChanged to the synchronization context captured here,
                // or to the thread pool if there is none. The handler may therefore run on the UI
                // thread while the sale is awaited.
                var progress = new Progress<TransactionIntermediateStatusMessage>();
                progress.ProgressChanged += (sender, e) =>
                {
                    // This status does not return early. Besides reporting, it learns the printer
                    // flag and, for EService, may print the seller copy.
                    if (e.Status == TransactionIntermediateStatus.WaitingForSignature)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na podpis...", IsLongMessage = false });

                        var newTerminalData = mapper.Map<TerminalPaymentDetails>(e.RawData);

                        if (e.RawData != null && newTerminalData != null)
                        {
                            // The first indication wins: PrintingIndicator 0 means no printer, any
                            // other value means a printer. Later data cannot change the flag until
                            // the next initialisation or disconnect.
                            if (!IsTerminalWithPrinter.HasValue)
                                IsTerminalWithPrinter = newTerminalData.PrintingIndicator != 0;
                        }

                        if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                        {
                            if (!string.IsNullOrEmpty(newTerminalData?.CardBrandName))
                            {
                                // The seller copy is printed only when the terminal is known to
                                // have no printer and nothing has been printed yet in this
                                // transaction. Example: two WaitingForSignature events print once.
                                // A SignVerificationFailed between them resets the guard, so the
                                // second event prints again.
                                if (IsTerminalWithPrinter.HasValue && IsTerminalWithPrinter!.Value == false && !IsSignVerified)
                                {
                                    fiscalPrinterService.PrintTerminalPaymentSeller(newTerminalData, false);
                                    IsSignVerified = true;
                                }
                            }
                        }
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForAuthorization)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Wymagana autoryzacja transakcji na terminalu płatniczym...", IsLongMessage = true });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForSignVerification)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Weryfikacja podpisu...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForSignVerificationCompleted)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Zweryfikowano podpis", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.CommunicationStarted)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Łączenie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCard)
                    {
                        // Waiting for card means waiting for a code when the sale is a BLIK
                        // payment, so the message differs.
                        if (isBlikPayment)
                        {
                            msg.Report(new PaymentStatusMessage { Message = "Czeka na kod BLIK...", IsLongMessage = false });
                        }
                        else
                        {
                            msg.Report(new PaymentStatusMessage { Message = "Odczyt karty...", IsLongMessage = false });
                        }

                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCardTask)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na odpowiedź...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCardRemoval)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na wyjęcie karty...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.Processing)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Przetwarzanie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.Printing)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Drukowanie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.ReceiptPrintedWaitingForReceipt)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Odbierz potwierdzenie", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.ReceiptPrintedWaitingForClient)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Oczekiwanie na decyzję klienta", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.CardRemoved)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Wyjęto kartę", IsLongMessage = false });
                        return;
                    }

                    // Clearing the guard allows the seller copy to be printed again on the next
                    // signature request.
                    if (e.Status == TransactionIntermediateStatus.SignVerificationFailed)
                    {
                        IsSignVerified = false;
                    }
                };

                // The wait uses config.Timeout in seconds. For example, 60 gives 60 seconds.
                // Cancelling the token ends the wait early.
                var result = await WaitForTransactionEndAsync(TimeSpan.FromSeconds(config.Timeout), progress, cancellationToken);
                // Only EService and Adyen results are mapped into TerminalPaymentDetails. The
                // other models return null TerminalData.
                TerminalPaymentDetails? terminalData = TerminalModel == POSSettingsModel.TerminalModelType.EService || TerminalModel == POSSettingsModel.TerminalModelType.Adyen ? mapper.Map<TerminalPaymentDetails>(result.RawData) : null;

                if (terminalData is not null)
                {
                    terminalData.IsRefund = false;
                }

                // ReconnectTerminalAsync takes the lifecycle lock. If the init package fails
                // there, IsInitialized becomes false, and the next sale throws
                // NotInitializedException until InitializeAsync runs.
                if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    await ReconnectTerminalAsync();
                }

                if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    if (result.RawData != null && terminalData != null)
                    {
                        if (!IsTerminalWithPrinter.HasValue)
                            IsTerminalWithPrinter = terminalData.PrintingIndicator != 0;
                    }
                }

                // For Adyen the printer flag always follows the configuration, inverted, rather
                // than terminal data.
                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                    IsTerminalWithPrinter = !config.IsTerminalWithPrinter;

                // The order of checks matters. Completed and correct means success. Canceled means
                // Cancel. Completed but incorrect means NotCompleted with the terminal's message.
                // Any other outcome, such as a timeout, becomes TerminalError.
                if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == true)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = true, TerminalData = terminalData };
                }
                else if (result.Canceled == true)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.Cancel, TerminalData = terminalData };
                }
                else if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == false)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, FailedDetails = result.Message, TerminalData = terminalData };
                }
                else
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalData = terminalData };
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                isInTransaction = false;
                // Runs after every sale, including thrown ones. A PolCardUdp connection that is
                // not Completed is reported as disconnected.
                NotifyPolCardConnectionFailure();
            }
        }

        /// <summary>
        /// Mirrors SendCardPaymentAsync for a refund. The currency is fixed to PLN, and there is no
        /// BLIK variant. The result data is flagged IsRefund. For PolCardUdp the reconnect happens
        /// before the terminal data is mapped.
        /// </summary>
        public async Task<Application.Interfaces.PaymentResult> SendCardRefundAsync(decimal ValueGross, IProgress<PaymentStatusMessage>? msg = null, CancellationToken cancellationToken = default)
        {
            isInTransaction = true;
            try
            {
                if (ValueGross <= 0.00M)
                    throw new ArgumentException("Kwota nie może być mniejsza lub równa 0");

                if (currentCompanyService.IsDemo == true)
                    return new Application.Interfaces.PaymentResult { Succedeed = true };

                if (!IsInitialized)
                    throw new NotInitializedException();

                msg?.Report(new PaymentStatusMessage { Message = "Wysyłanie żądania" });

                if (terminalService.State != ConnectionState.Completed)
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można przyjąć zwrotu.");

                Guid transactionGuid = Guid.NewGuid();
                string posData = $"{applicationInfoService.ManufacturerName};{applicationInfoService.ApplicationName};{applicationInfoService.ApplicationVersion}";

                string serviceId = string.Empty;

                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    serviceId = GenerateAdyenServiceId();
                    await SaveServiceId(transactionGuid, serviceId);
                }

                // The refund call passes the same fiscal-server flag and posData as a sale. For
                // Adyen it also passes the stored service id.
                if (!await terminalService.Refund(ValueGross, "PLN", requestServiceId: serviceId, transactionId: transactionGuid.ToString(), isFiscalServerUsed: !config.IsTerminalWithPrinter, posData: posData))
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można przyjąć zwrotu.");

                msg?.Report(new PaymentStatusMessage { Message = "Trwa realizacja zwrotu" });
                msg ??= new Progress<PaymentStatusMessage>();
                IsSignVerified = false;

                var progress = new Progress<TransactionIntermediateStatusMessage>();
                progress.ProgressChanged += (sender, e) =>
                {
                    if (e.Status == TransactionIntermediateStatus.WaitingForSignature)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na podpis...", IsLongMessage = false });

                        var newTerminalData = mapper.Map<TerminalPaymentDetails>(e.RawData);

                        if (e.RawData != null && newTerminalData != null)
                        {
                            if (!IsTerminalWithPrinter.HasValue)
                                IsTerminalWithPrinter = newTerminalData.PrintingIndicator != 0;
                        }

                        if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                        {
                            if (!string.IsNullOrEmpty(newTerminalData?.CardBrandName))
                            {
                                if (IsTerminalWithPrinter.HasValue && IsTerminalWithPrinter!.Value == false && !IsSignVerified)
                                {
                                    fiscalPrinterService.PrintTerminalPaymentSeller(newTerminalData, false);
                                    IsSignVerified = true;
                                }
                            }
                        }
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForAuthorization)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Wymagana autoryzacja transakcji na terminalu płatniczym...", IsLongMessage = true });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForSignVerification)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Weryfikacja podpisu...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForSignVerificationCompleted)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Zweryfikowano podpis", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.CommunicationStarted)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Łączenie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCard)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Odczyt karty...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCardTask)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na odpowiedź...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.WaitingForCardRemoval)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Czeka na wyjęcie karty...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.Processing)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Przetwarzanie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.Printing)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Drukowanie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.ReceiptPrintedWaitingForReceipt)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Odbierz potwierdzenie", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.ReceiptPrintedWaitingForClient)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Oczekiwanie na decyzję klienta", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.CardRemoved)
                    {

                        msg.Report(new PaymentStatusMessage { Message = "Wyjęto kartę", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.SignVerificationFailed)
                    {
                        IsSignVerified = false;
                    }

                };

                // Same timeout rule as a sale: config.Timeout seconds, ended early by the token.
                var result = await WaitForTransactionEndAsync(TimeSpan.FromSeconds(config.Timeout), progress, cancellationToken);

                if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    await ReconnectTerminalAsync();
                }

                TerminalPaymentDetails? terminalData = TerminalModel == POSSettingsModel.TerminalModelType.Adyen || TerminalModel == POSSettingsModel.TerminalModelType.EService ? mapper.Map<TerminalPaymentDetails>(result.RawData) : null;

                if (terminalData is not null)
                {
                    terminalData.IsRefund = true;
                }

                if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    if (result.RawData != null && terminalData != null)
                    {
                        if (!IsTerminalWithPrinter.HasValue)
                            IsTerminalWithPrinter = terminalData.PrintingIndicator != 0;
                    }
                }

                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                    IsTerminalWithPrinter = !config.IsTerminalWithPrinter;

                if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == true)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = true, TerminalData = terminalData };
                }
                else if (result.Canceled == true)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.Cancel, TerminalData = terminalData };
                }
                else if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == false)
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, FailedDetails = result.Message, TerminalData = terminalData };
                }
                else
                {
                    return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalData = terminalData };
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                isInTransaction = false;
                NotifyPolCardConnectionFailure();
            }
        }

        /// <summary>
        /// Asks the terminal for its daily report and waits for the operation to end. Adyen needs a
        /// stored service id. EService fetches the report and then runs a reconciliation, which
        /// must succeed. PolCardUdp returns a plain failure when its report says it did not
        /// succeed. Eft30Pol requests no report and goes straight to waiting. Only EService and
        /// Adyen report data is mapped into the result.
        /// </summary>
        public async Task<DailyReportResult> RetrieveTerminalDailyReportData(CancellationToken cancellationToken = default, IProgress<PaymentStatusMessage>? msg = null)
        {
            isInTransaction = true;
            try
            {
                if (currentCompanyService.IsDemo == true)
                    return new DailyReportResult { Succedeed = true };

                if (!IsInitialized)
                    throw new NotInitializedException();

                msg?.Report(new PaymentStatusMessage { Message = "Wysyłanie żądania" });
                if (terminalService.State != ConnectionState.Completed)
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można wydrukować raportu dobowego.");

                IDailyReport? dailyReportData = null;

                if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {

                    var serviceId = GenerateAdyenServiceId();
                    await SaveServiceId(null, serviceId);
                    dailyReportData = await terminalService.RetrieveDaylyReport(serviceId);
                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    dailyReportData = await terminalService.RetrieveDaylyReport();

                    // A failed reconciliation is treated as a connection error, even though the
                    // report itself has already been read.
                    if (!await terminalService.ReconciliationAsync())
                        throw new ConnectionException("Błąd połączenia z terminalem. Nie można wydrukować raportu dobowego.");
                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    // The explicit cast requires the PolCard connection to return the PolCard
                    // DailyReport type. Any other type throws InvalidCastException. The early
                    // failure return here skips the reconnect.
                    var polcardDailyReport = (zaltelin.Payments.PolCard.Models.DailyReport)await terminalService.RetrieveDaylyReport();
                    if (!polcardDailyReport.IsSuccess)
                        return new DailyReportResult { Succedeed = false };
                }

                msg?.Report(new PaymentStatusMessage { Message = "Drukowanie raportu dobowego" });
                msg ??= new Progress<PaymentStatusMessage>();

                var progress = new Progress<TransactionIntermediateStatusMessage>();
                progress.ProgressChanged += (sender, e) =>
                {
                    if (e.Status == TransactionIntermediateStatus.CommunicationStarted)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Łączenie...", IsLongMessage = false });
                        return;
                    }

                    if (e.Status == TransactionIntermediateStatus.Processing)
                    {
                        msg.Report(new PaymentStatusMessage { Message = "Przetwarzanie...", IsLongMessage = false });
                        return;
                    }

                };

                var result = await WaitForTransactionEndAsync(TimeSpan.FromSeconds(config.Timeout), progress, cancellationToken);
                TerminalDailyRaportData? mappedData = null;

                if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    // As after a sale, PolCardUdp reconnects under the lifecycle lock once the
                    // report has ended.
                    await ReconnectTerminalAsync();
                }

                if (TerminalModel == POSSettingsModel.TerminalModelType.EService || TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    mappedData = mapper.Map<TerminalDailyRaportData>(dailyReportData);
                }

                // The pattern check is false for null raw data, so the printer flag is learned
                // only from real EService terminal data.
                if (result.RawData is EServiceTerminalData)
                {
                    if (!IsTerminalWithPrinter.HasValue)
                        IsTerminalWithPrinter = ((EServiceTerminalData)result.RawData!).TransactionData.Details.PrintingIndicator != 0;
                }

                if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == true)
                {
                    return new DailyReportResult { Succedeed = true, TerminalDailyRaportData = mappedData };
                }
                else if (result.Canceled == true)
                {
                    return new DailyReportResult { Succedeed = false, FailedType = PaymentFailedType.Cancel, TerminalDailyRaportData = mappedData };
                }
                else if (result.TransactionCompleted == true && result.TransactionCompletedCorectly == false)
                {
                    return new DailyReportResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, FailedDetails = result.Message, TerminalDailyRaportData = mappedData };
                }
                else
                {
                    return new DailyReportResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalDailyRaportData = mappedData };
                }
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                isInTransaction = false;
            }
        }

        /// <summary>
        /// Asks the terminal for the status of its last transaction. Unlike a sale, there is no
        /// demo shortcut. The work goes to a model-specific helper. Eft30Pol and None reach the
        /// final return and get null instead of a PaymentResult.
        /// </summary>
        public async Task<Application.Interfaces.PaymentResult> CheckLastPaymentStatus(IProgress<string>? msg = null)
        {
            isInTransaction = true;
            try
            {
                if (!IsInitialized)
                    throw new NotInitializedException();

                if (terminalService.State != ConnectionState.Completed)
                    throw new ConnectionException("Błąd połączenia z terminalem. Nie można sprawdzić statusu ostatniej transakcji.");

                if (TerminalModel == POSSettingsModel.TerminalModelType.EService)
                {
                    return await EServiceLastPaymentStatus(msg);
                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
                {
                    return await AdyenLastPaymentStatus(msg);
                }
                else if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
                {
                    return await PolCardLastPaymentStatus(msg);
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                isInTransaction = false;
            }
        }

        /// <summary>
        /// Reports whether the stored settings are complete enough for the chosen model. It reads
        /// the settings fresh and changes no state. Every model needs a LocalInterfaceId that
        /// parses as a Guid. Example: EService with TerminalIp set but TerminalPort 0 gives false.
        /// None gives false.
        /// </summary>
        public async Task<bool> CheckIsConfigured()
        {
            var settings = await _configurationService.GetTerminalConfigurationAsync();

            var model = GetInitialTermialModel(settings);

            switch (model)
            {
                case POSSettingsModel.TerminalModelType.Eft30Pol:
                    return !string.IsNullOrEmpty(settings.TerminalID) && Guid.TryParse(settings.LocalInterfaceId, out _);
                case POSSettingsModel.TerminalModelType.EService:
                case POSSettingsModel.TerminalModelType.PolCardUdp:
                    return !string.IsNullOrEmpty(settings.TerminalIp) && settings.TerminalPort > 0 && Guid.TryParse(settings.LocalInterfaceId, out _);
                case POSSettingsModel.TerminalModelType.Adyen:
                    // Adyen additionally needs a terminal name, key name, key password and a key
                    // version above zero. The IP is only checked for being non-empty, not for
                    // parsing.
                    return !string.IsNullOrEmpty(settings.TerminalIp) && Guid.TryParse(settings.LocalInterfaceId, out _) &&
                           !string.IsNullOrEmpty(settings.TerminalName) && !string.IsNullOrEmpty(settings.TerminalKeyName) && !string.IsNullOrEmpty(settings.TerminalKeyPassword) && settings.TerminalKeyVersion > 0;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Does not take the lifecycle lock or set isInTransaction, so it can run while a sale or
        /// refund is waiting in WaitForTransactionEndAsync. Models other than Adyen and PolCardUdp
        /// return true without contacting the terminal.
        /// </summary>
        public async Task<bool> CancelTransactionAsync()
        {
            if (TerminalModel == POSSettingsModel.TerminalModelType.Adyen)
            {
                var serviceId = GenerateAdyenServiceId();
                await SaveServiceId(null, serviceId);
                return await terminalService!.CancelSellAsync(serviceId);
            }
            else if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp)
            {
                return await terminalService!.CancelSellAsync();
            }

            return true;
        }

        /// <summary>
        /// An explicit Protocol always wins. Without one, a non-empty TerminalID selects Eft30Pol
        /// and anything else selects None. Example: Protocol null and TerminalID empty give None,
        /// and initialisation then connects nothing.
        /// </summary>
        private POSSettingsModel.TerminalModelType GetInitialTermialModel(POSSettingsModel settings)
        {
            return settings.Protocol == null ? (!string.IsNullOrEmpty(settings.TerminalID) ? POSSettingsModel.TerminalModelType.Eft30Pol : POSSettingsModel.TerminalModelType.None) : settings.Protocol.Value;
        }

        /// <summary>
        /// Builds the login request for Adyen initialisation. It stores a new service id without a
        /// transaction guid first. OperatorID is null when no user is logged in.
        /// </summary>
        private async Task<AdyenLoginModel> GetLoginModel()
        {
            var currentUser = userPermissionManager.GetCurrentUser();
            string serviceID = GenerateAdyenServiceId();
            await SaveServiceId(null, serviceID);

            return new AdyenLoginModel
            {
                ApplicationName = applicationInfoService.ApplicationName,
                ManufacturerID = applicationInfoService.ManufacturerName,
                OperatorID = currentUser?.UserName,
                OperatorLanguage = "pl",
                CertificationCode = "N/A",
                SoftwareVersion = applicationInfoService.ApplicationVersion,
                RequestServiceId = serviceID,
            };
        }

        /// <summary>
        /// Describes the host for the Adyen connection, taking the OS description and version from
        /// the runtime.
        /// </summary>
        private AdyenAppInfo GetAppInfo()
        {
            return new AdyenAppInfo()
            {
                MerchantApplicationName = applicationInfoService.ApplicationName,
                MerchantApplicationVersion = applicationInfoService.ApplicationVersion,
                MerchantDeviceOs = RuntimeInformation.OSDescription,
                MerchantDeviceOsVersion = System.Environment.OSVersion.Version.ToString(),
            };
        }

        /// <summary>
        /// Builds the ECR identification for PolCardUdp. The modification date comes from the
        /// assembly metadata entry PolCardEcrBuildDate when present, otherwise from a file
        /// timestamp.
        /// </summary>
        private PolCardEcrInfo GetPolCardEcrInfo()
        {
            var buildDate = typeof(PaymentService).Assembly
                .GetCustomAttributes<AssemblyMetadataAttribute>()
                .FirstOrDefault(attribute => attribute.Key == "PolCardEcrBuildDate")?
                .Value;

            return new PolCardEcrInfo
            {
                ApplicationName = applicationInfoService.ApplicationName,
                ManufacturerName = applicationInfoService.ManufacturerName,
                ApplicationVersion = applicationInfoService.ApplicationVersion,
                ModificationDate = GetPolCardEcrModificationDate(buildDate),
                ProtocolVersion = applicationInfoService.PolcardProtocolVersion,
            };
        }

        /// <summary>
        /// Accepts exactly the yyyyMMddHHmmss format: 14 digits, no separators, culture-invariant.
        /// A null, missing or differently shaped value falls back to the last write time in UTC of
        /// the assembly file. When Location is empty, as for an assembly loaded from a bundle, it
        /// uses the process executable instead.
        /// </summary>
        private static DateTime GetPolCardEcrModificationDate(string? buildDate)
        {
            if (DateTime.TryParseExact(
                    buildDate,
                    "yyyyMMddHHmmss",
                    CultureInfo.InvariantCulture,
                    DateTimeStyles.None,
                    out DateTime parsedBuildDate))
            {
                return parsedBuildDate;
            }

            string? assemblyLocation = typeof(PaymentService).Assembly.Location;
            return File.GetLastWriteTimeUtc(string.IsNullOrEmpty(assemblyLocation) ? System.Environment.ProcessPath! : assemblyLocation);
        }

        /// <summary>
        /// The "N" format gives 32 lowercase hex digits without dashes. The range [^10..] keeps the
        /// last 10 of them, so every id is 10 hex characters.
        /// </summary>
        private static string GenerateAdyenServiceId()
        {
            string value = Guid.NewGuid().ToString("N");
            return value[^10..];
        }

        /// <summary>
        /// Must complete before the id is sent to the terminal, so the record of the request exists
        /// first. It relies on config having been loaded by a prior initialisation for
        /// TerminalName.
        /// </summary>
        private async Task SaveServiceId(Guid? transactionGuid, string serviceId)
        {
            await _mediator.Send(new SaveAdyenTerminalTransactionCommand(transactionGuid, serviceId, config.TerminalName));
        }

        /// <summary>
        /// For EService the fiscal-server flag is always true. Approve maps to success and any
        /// other transaction result to NotCompleted. The printer flag is learned here too if still
        /// unknown.
        /// </summary>
        private async Task<Application.Interfaces.PaymentResult> EServiceLastPaymentStatus(IProgress<string> msg = null)
        {
            var result = (EServiceTerminalData)await terminalService.CheckLastPaymentStatus(isFiscalServerUsed: true, progress: msg);
            var newTerminalData = mapper.Map<TerminalPaymentDetails>(result);

            if (result.TransactionData != null && newTerminalData != null)
            {
                if (!IsTerminalWithPrinter.HasValue)
                    IsTerminalWithPrinter = newTerminalData.PrintingIndicator != 0;
            }

            if (result.TransactionData.TransactionResult == zaltelin.Payments.eService.Enums.TransactionResult.Approve)
                return new Application.Interfaces.PaymentResult { Succedeed = true, TerminalData = newTerminalData };
            else if (result.TransactionData.TransactionResult != zaltelin.Payments.eService.Enums.TransactionResult.Approve)
                return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, TerminalData = newTerminalData };

            return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalData = newTerminalData };
        }

        /// <summary>
        /// A null result or any response result other than Success is reported as NotCompleted,
        /// with whatever mapped data is available.
        /// </summary>
        private async Task<Application.Interfaces.PaymentResult> AdyenLastPaymentStatus(IProgress<string> msg = null)
        {
            var serviceId = GenerateAdyenServiceId();
            await SaveServiceId(null, serviceId);
            var result = (AdyenTerminalData)await terminalService.CheckLastPaymentStatus(requestServiceId: serviceId, isFiscalServerUsed: !config.IsTerminalWithPrinter, progress: msg);
            var newTerminalData = mapper.Map<TerminalPaymentDetails>(result);

            if (result != null && result.Response?.Result == AdyenResultType.Success)
                return new Application.Interfaces.PaymentResult { Succedeed = true, TerminalData = newTerminalData };
            else if (result == null || result.Response?.Result != AdyenResultType.Success)
                return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, TerminalData = newTerminalData };
            else
                return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalData = newTerminalData };
        }

        /// <summary>
        /// Checks are ordered. A null result or blank raw response is TerminalError. Result code
        /// 9000 is NotCompleted with a fixed explanation. Then IsSuccess means success, and
        /// anything else is NotCompleted. Code 9000 is tested before IsSuccess, so it can never
        /// count as a success.
        /// </summary>
        private async Task<Application.Interfaces.PaymentResult> PolCardLastPaymentStatus(IProgress<string> msg = null)
        {
            var result = (PolCardTerminalData)await terminalService.CheckLastPaymentStatus(isFiscalServerUsed: true, progress: msg);
            var newTerminalData = mapper.Map<TerminalPaymentDetails>(result);

            if (result == null || string.IsNullOrWhiteSpace(result.RawResponse))
                return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.TerminalError, TerminalData = newTerminalData };

            if (result.ResultCode == "9000")
                return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, FailedDetails = "Terminal nie ma dostępnej ostatniej transakcji (kod 9000).", TerminalData = newTerminalData };

            if (result.IsSuccess)
                return new Application.Interfaces.PaymentResult { Succedeed = true, TerminalData = newTerminalData };

            return new Application.Interfaces.PaymentResult { Succedeed = false, FailedType = PaymentFailedType.NotCompleted, TerminalData = newTerminalData };
        }

        /// <summary>
        /// Thin wrapper so that every transaction path waits through the same call with the current
        /// connection.
        /// </summary>
        private Task<TransactionWaitStatus> WaitForTransactionEndAsync(TimeSpan timeout, IProgress<TransactionIntermediateStatusMessage>? progress, CancellationToken cancellationToken)
        {
            return terminalService!.WaitForTransactionEnd(timeout, progress, cancellationToken);
        }

        /// <summary>
        /// Used after every PolCardUdp transaction. It runs under the lifecycle lock, so it waits
        /// for any running lease check. If the connection is already Completed, it is just marked
        /// connected. Otherwise one init package is sent, and a failure marks the service
        /// uninitialised and stops the timer. It returns false when the service is disposed or has
        /// no connection. The event is raised in every case.
        /// </summary>
        private async Task<bool> ReconnectTerminalAsync()
        {
            await _terminalLifecycleLock.WaitAsync();
            try
            {
                if (Volatile.Read(ref _isDisposed) != 0 || terminalService is null)
                    return false;

                if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp &&
                    terminalService.State == ConnectionState.Completed)
                {
                    IsConnected = true;
                    return true;
                }

                IsConnected = await terminalService.SendInitPackageAsync();
                if (!IsConnected)
                {
                    IsInitialized = false;
                    ChangeRefreshLeaseTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
                }

                return IsConnected;
            }
            finally
            {
                _terminalLifecycleLock.Release();
                OnConnectionStateChanged?.Invoke();
            }
        }

        /// <summary>
        /// Runs after each sale and refund without taking the lock. The null-conditional makes a
        /// missing connection count as not Completed, so PolCardUdp without a connection is also
        /// reported as disconnected. IsInitialized is left unchanged.
        /// </summary>
        private void NotifyPolCardConnectionFailure()
        {
            if (TerminalModel == POSSettingsModel.TerminalModelType.PolCardUdp &&
                (terminalService?.State != ConnectionState.Completed))
            {
                IsConnected = false;
                OnConnectionStateChanged?.Invoke();
            }
        }
    }
}
