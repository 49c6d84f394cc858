/*
 * Wraps a vendor fiscalization library so the rest of the application can drive a networked fiscal
 * printer that speaks the Posnet, Novitus or Elzab protocol. Connection is lazy: every public
 * print or status method takes xLockProgress, calls TryInitialize, runs the blocking driver call
 * on the thread pool, turns exceptions into a logged null result, and finally republishes the
 * connection state. Initialize reads fresh settings, resolves the local network interface through
 * MediatR, builds the protocol driver over TCP and loads the printer's PTU-to-VAT table, which
 * GetPTU later uses to map each sale line. A configuration-changed notification from the event bus
 * tears down and rebuilds an existing connection, and Dispose unregisters that handler.
 */
using zaltelin.Fiscalization.Abstractions;
using zaltelin.Fiscalization.Abstractions.Interfaces;
using zaltelin.Fiscalization.Abstractions.Models;
using zaltelin.Fiscalization.ElzabSTX;
using zaltelin.Fiscalization.ElzabSTX.Interface;
using zaltelin.Fiscalization.ElzabSTX.Services;
using zaltelin.Fiscalization.NovitusOnline;
using zaltelin.Fiscalization.NovitusOnline.Interface;
using zaltelin.Fiscalization.NovitusOnline.Services;
using zaltelin.Fiscalization.PosnetOnline;
using zaltelin.Fiscalization.PosnetOnline.Services;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Settings.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.Models;
using Lorvomex.Detal.Common.UI.Services;
using Lorvomex.Detal.Server.Shared.Utilty;
using Lorvomex.Detal.Server.Shared.WellKnown;
using static Lorvomex.Detal.Server.Shared.WellKnown.AppEnums;
using static Lorvomex.Detal.Server.Shared.WellKnown.LorvomexEnums;
using System.Net;
using System.Text.RegularExpressions;

namespace Lorvomex.Detal.Common.Infrastructure.Services;

/// <summary>
/// The constructor subscribes the instance to the event bus, so Dispose must be called to drop that
/// subscription.
/// </summary>
public class FiscalPrinterService : IFiscalPrinterService, IDisposable
{
	private readonly IFiscalPrinterConfigurationService configurationService;
	private readonly ICurrentCompanyService currentCompanyService;
	private readonly IMediator mediator;
	private readonly ILogger<FiscalPrinterService> logger;
	private readonly IEventBus eventBus;
	private bool isDisposed;
	/// <summary>
	/// Becomes true only in SetVatRates after a non-empty VAT table is loaded, and Disconnect
	/// clears it, so it also means ptuVatRates and fiscalizationService are set.
	/// </summary>
	private bool isInitialized = false;
	/// <summary>
	/// Holds the last value passed to UpdateConnectionState; it is compared there so the event
	/// fires only on a change.
	/// </summary>
	private bool isConnected = false;
	/// <summary>
	/// Maps the printer's PTU slots to VAT rates; null whenever the service is not initialized.
	/// </summary>
	private Dictionary<PTU, VatRate>? ptuVatRates;
	private FiscalPrinterSettingsModel? settings;
	/// <summary>
	/// The protocol-specific driver chosen in Initialize; Disconnect disposes it and sets it to
	/// null.
	/// </summary>
	private IFiscalizationService? fiscalizationService;

	/// <summary>
	/// TryInitialize stops waiting for Initialize after this span; WaitAsync then throws
	/// TimeoutException, though the Initialize task itself is not stopped.
	/// </summary>
	private static readonly TimeSpan InitializationTimeout = TimeSpan.FromSeconds(10);
	/// <summary>
	/// Guards the connect and disconnect steps inside TryInitialize.
	/// </summary>
	private readonly SemaphoreSlim xLockInit = new(1, 1);
	/// <summary>
	/// Serializes whole printer operations so only one command sequence reaches the device at a
	/// time; public methods take it before TryInitialize, so the lock order is progress first, then
	/// init.
	/// </summary>
	private readonly SemaphoreSlim xLockProgress = new(1, 1);

	#region PROPERTIES

	public Protocol? CurrentProtocol { get; private set; }

	public event StateChanged? OnConnectionStateChanged;

	public bool IsConnected => isConnected;

	#endregion

	#region CONSTRUCTORS & DESTRUCTORS

	public FiscalPrinterService(IMediator mediator, IFiscalPrinterConfigurationService configurationService, 
		ICurrentCompanyService currentCompanyService, ILogger<FiscalPrinterService> logger, IEventBus eventBus)
	{
		this.mediator = mediator;
		this.configurationService = configurationService;
		this.currentCompanyService = currentCompanyService;
		this.logger = logger;
		this.eventBus = eventBus;

        // After this, ConfigChanged runs for every saved printer configuration until Dispose(bool)
        // unregisters it.
        eventBus.Register<FiscalPrinterConfigurationChangedNotification>(ConfigChanged);
    }

    public async Task ConfigChanged(FiscalPrinterConfigurationChangedNotification notification)
    {
            // Only an established connection is rebuilt; when not initialized, the next
            // operation's TryInitialize reads the new settings anyway.
            if (isInitialized)
            {
                // Taking the progress lock makes the reconnect wait until any running print has
                // finished.
                await xLockProgress.WaitAsync();
                try
                {
                    // Disconnect clears isInitialized, which forces TryInitialize to build a new
                    // driver from the saved settings.
                    Disconnect();
                    await TryInitialize();
                }
                catch (Exception ex)
                {
                    // The failure is only logged; the service stays disconnected and the next
                    // operation tries to connect again.
                    logger.LogError(ex, "Wystąpił błąd podczas ponownego otwierania połączenia z drukarką fiskalna po zapisaniu ustawień");
                }
                finally
                {
                    xLockProgress.Release();
                }
            }
    }
    #endregion

    public async Task<bool> CheckIsConfigured()
    {
		// This also overwrites the cached settings field that Initialize and SetVatRates read.
		settings = await configurationService.GetConfigurationAsync();

		// All three must hold: a parseable printer IP, a port above zero and a local interface id
		// that parses as a Guid; for example port 0 with a valid IP gives false.
		if (IPAddress.TryParse(settings.PrinterIP, out _) && settings.PrinterPort > 0 && Guid.TryParse(settings.LocalInterfaceId, out _)) return true;

		return false;
	}

	public async Task<IFiscalizationResult<CountersStatus>?> PrintReceipt(List<IFiscalReceiptPosition> positions, List<IFiscalReceiptPayment> payments, string NIP, string PESEL,
		List<IFiscalReceiptPosition> returnablePackagingPositions)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();
			IIdentifier? identifier;

			// NIP takes precedence over PESEL; when both are empty the receipt carries no
			// contractor identifier.
			if (!string.IsNullOrEmpty(NIP)) identifier = new NipIdentifier(NIP);
			else if (!string.IsNullOrEmpty(PESEL)) identifier = new PeselIdentifier(PESEL);
			else identifier = null;

			Receipt model = new Receipt()
			{
				ContractorIdentifier = identifier
			};

			foreach (var payment in payments)
			{
				// Deposit and Voucher both map to Ppd; any other payment type throws
				// NotSupportedException, which the generic catch turns into a null result.
				PaymentMethod method = payment.PaymentType switch
				{
					PaymentType.Cash => PaymentMethod.Cash,
					PaymentType.Card => PaymentMethod.Card,
					PaymentType.Deposit => PaymentMethod.Ppd,
					PaymentType.Voucher => PaymentMethod.Ppd,
					_ => throw new NotSupportedException(),
				};
				model.Payments.Add(new ReceiptPaymentMethod(method, payment.PaymentValue));
			}

            foreach (var position in positions)
			{
				// GetPTU may throw VatRateNotSupportedException, which abandons the whole receipt
				// before anything is sent to the printer.
				PTU ptu = GetPTU(position);
				ReceiptLine receiptLine = new ReceiptLine(GetFiscalName(position, ptu), position.Quantity, position.Price, ptu);
				// Only a positive gross discount becomes a line discount; zero or negative values
				// add nothing.
				if (position.DiscountValueGross > 0) receiptLine.DiscountMarkup = ReceiptDiscountMarkup.CreateByValue(DiscountType.Discount, null, position.DiscountValueGross);
				model.Lines.Add(receiptLine);
            }

            // sprzedaż zwrotna opakowań
			foreach(var position in returnablePackagingPositions)
			{
				// Value is computed from the already rounded unit price and rounded again, so it
				// equals the printed price times the quantity.
				model.ReturnablePackages.Add(new ReturnablePackageLine()
				{
					PackageName = position.FiscalName,
					Price = Calculator.RoundValue(position.Price),
					Quantity = position.Quantity,
					Value = Calculator.RoundValue(position.Quantity * Calculator.RoundValue(position.Price))
				});
			}

			// błąd 2038 jeżeli jest w trakcie wykonania operacja na drukarce, zamykamy ją i ponawiamy
			var result = await Task.Run(() =>
			{
				// The driver call is synchronous, so it runs on the thread pool to keep the
				// caller's thread free.
				return fiscalizationService?.PrintReceipt(model);
			});
			// Retries exactly once after CancelTransaction; the second result is returned whatever
			// its outcome.
			if (!result.Succeded && result.Error.Number == 2038)
			{
				await Task.Run(() =>
				{
					return fiscalizationService?.CancelTransaction();
				});
				result = await Task.Run(() =>
				{
					return fiscalizationService?.PrintReceipt(model);
				});
			}
			return result;
		}
		catch (VatRateNotSupportedException ex)
		{
			logger.LogError(ex, "Drukarka nie obsługuje przesłanej stawki VAT");
			return null;
		}
		catch (FiscalPrinterNotInitializedException ex)
		{
			logger.LogError(ex, "Brak połączenia z drukarką fiskalną");
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody PrintReceipt w FriscalPrinterService");
			return null;
		}
		finally
		{
			// The lock is released first, then the state comes from the driver's own IsConnected,
			// so a link that dropped during printing is reported to listeners.
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

    /// <summary>
    /// Builds an Invoice from the same position mapping as PrintReceipt and sends it with the same
    /// single retry on error 2038.
    /// </summary>
    public async Task<IFiscalizationResult<CountersStatus>?> PrintInvoice(int additionalCopies, InvoiceContractor Contractor, string invoiceNumber,
									 List<IFiscalReceiptPosition> positions, string paymentForm, List<IFiscalReceiptPosition> returnablePackagingPositions,
                                     List<string>? nonfiscalData = null)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

            Invoice invoice = new Invoice()
			{
				AdditionalCopies = additionalCopies,
				Contractor = Contractor,
				InvoiceNumber = invoiceNumber
            };
            // When null, the invoice keeps the non-fiscal list it was constructed with.
            if (nonfiscalData != null)
            {
                invoice.NonfiscalDataList.AddRange(nonfiscalData);
            }

            // dodajemy positions
            foreach (var position in positions)
			{
				PTU ptu = GetPTU(position);
				ReceiptLine receiptLine = new ReceiptLine(GetFiscalName(position, ptu), position.Quantity, position.Price, ptu);
				if (position.DiscountValueGross > 0) receiptLine.DiscountMarkup = ReceiptDiscountMarkup.CreateByValue(DiscountType.Discount, null, position.DiscountValueGross);
				invoice.Lines.Add(receiptLine);
			}

			invoice.PaymentForm = paymentForm;

            // błąd 2038 jeżeli jest w trakcie wykonania operacja na drukarce, zamykamy ją i ponawiamy
            var result = await Task.Run(() =>
			{
				// The boolean argument is passed to the driver unchanged.
				return fiscalizationService?.PrintInvoice(invoice, false);
			});
			if (!result.Succeded && result.Error.Number == 2038)
			{
				await Task.Run(() =>
				{
					return fiscalizationService?.CancelTransaction();
				});
				result = await Task.Run(() =>
				{
					return fiscalizationService?.PrintInvoice(invoice, false);
				});
			}
			return result;
        }
		catch (VatRateNotSupportedException ex)
		{
			logger.LogError(ex, "Drukarka nie obsługuje przesłanej stawki VAT");
			return null;
		}
		catch (FiscalPrinterNotInitializedException ex)
		{
			logger.LogError(ex, "Brak połączenia z drukarką fiskalną");
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody PrintInvoice w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	/// <summary>
	/// Same pattern as the remaining public methods: lock, lazy connect, driver call on the thread
	/// pool, null on any failure, then release and state refresh; a null result means no call
	/// completed, unlike a returned result that reports failure.
	/// </summary>
	public async Task<IFiscalizationResult?> PrintPayment(Payment model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintPayment(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			// Returns null without logging here; SetVatRates logs its own failures before
			// throwing.
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintCardConfirmation(CardConfirmation model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintCardConfirmation(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	/// <summary>
	/// A null return means the printer was unreachable or the call threw, not that the mechanism
	/// reported a problem.
	/// </summary>
	public async Task<IFiscalizationResult<MechanismStatus?>?> GetMechanismStatus()
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.GetMechanismStatus();
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult<DeviceMainStatus>?> GetMainStatus()
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.GetMainStatus();
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> OpenDrawer()
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.OpenDrawer();
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	/// <summary>
	/// The report is requested for the local current time, taken on the thread-pool thread.
	/// </summary>
	public async Task<IFiscalizationResult?> PrintDailyReport()
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.DailyReport(DateTime.Now);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintTerminalDailyReport(TerminalDailyRaportData terminalDailyRaportData)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				// The report data object is passed to the driver as is.
				return fiscalizationService.TerminalDailyReport(terminalDailyRaportData);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintMonthlyReport()
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				// Requests the previous calendar month; AddMonths(-1) handles the year rollover,
				// so a call in January asks for December of the prior year.
				return
					fiscalizationService.MonthlyReport(new YearMonth(DateTime.Now.AddMonths(-1).Year,
						DateTime.Now.AddMonths(-1).Month), false);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintGiftCard(GiftCard giftCard)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintGiftCard(giftCard);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintTerminalPaymentClient(TerminalPaymentDetails model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintTerminalPaymentClient(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintTerminalPaymentSeller(TerminalPaymentDetails model, bool printSecondPayment)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				// printSecondPayment is passed through to the driver unchanged.
				return fiscalizationService.PrintTerminalPaymentSeller(model, printSecondPayment);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintReturnConfirmation(ReturnPrintModel model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintReturnConfirmation(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintTerminalReturnClientConfirmation(TerminalReturnPrintModel model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintTerminalReturnClientConfirmation(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	public async Task<IFiscalizationResult?> PrintTerminalReturnSellerConfirmation(TerminalReturnPrintModel model)
	{
		try
		{
			await xLockProgress.WaitAsync();

			await TryInitialize();

			return await Task.Run(() =>
			{
				return fiscalizationService.PrintTerminalReturnSellerConfirmation(model);
			});
		}
		catch (FiscalPrinterNotInitializedException)
		{
			return null;
		}
		catch (Exception e)
		{
			logger.LogError(e, "Błąd podczas wykonywania metody Invoke w FriscalPrinterService");
			return null;
		}
		finally
		{
			xLockProgress.Release();
			UpdateConnectionState(fiscalizationService?.IsConnected ?? false);
		}
	}

	#region METHODS

	/// <summary>
	/// Three cases: initialized and connected returns at once; initialized but last reported as
	/// disconnected is torn down and rebuilt; not initialized runs Initialize under the timeout. If
	/// Initialize returns without setting isInitialized, the method throws
	/// FiscalPrinterNotInitializedException.
	/// </summary>
	private async Task TryInitialize()
	{
		await xLockInit.WaitAsync();
		try
		{
			// isConnected here is the last state published, so a failure seen by the previous
			// operation triggers a full reconnect.
			if (isInitialized && isConnected) return;
			if (isInitialized) Disconnect();
			// A TimeoutException from the wait propagates to the caller's generic catch, which
			// logs it and returns null.
			if (!isInitialized) await Initialize().WaitAsync(InitializationTimeout);
			if (!isInitialized) throw new FiscalPrinterNotInitializedException();
			return;
        }
		finally
		{
			xLockInit.Release();
			// Reports connected only when initialization succeeded and the driver itself says it
			// is connected.
			UpdateConnectionState(isInitialized && (fiscalizationService?.IsConnected ?? false));
        }
    }

	/// <summary>
	/// Leaves the service uninitialized without throwing when no local IP is found, the protocol
	/// matches no branch, or the TCP connect returns false; TryInitialize turns that into
	/// FiscalPrinterNotInitializedException.
	/// </summary>
	private async Task Initialize()
	{
		settings = await configurationService.GetConfigurationAsync();
		CurrentProtocol = settings.Protocol;
		IPAddress? localIp = null;
		// A LocalInterfaceId that does not parse, a failed query or no matching interface all
		// leave localIp null, so no connection is attempted.
		if (Guid.TryParse(settings.LocalInterfaceId, out Guid localInterfaceGuid))
		{
			var queryResult = await mediator.Send(new RetrieveLocalInterfacesQuery());

			if (queryResult.IsSuccess)
				localIp = queryResult.Data.FirstOrDefault(x => x.InterfaceID == localInterfaceGuid)?.IPAddress;
		}

		if (localIp is not null)
		{
			try
			{
				// Each branch disposes any old driver, opens TCP from the chosen local IP to the
				// printer endpoint, wraps it in the protocol driver and loads the VAT table.
				if (settings.Protocol == Protocol.Posnet)
				{
					Disconnect();
					zaltelin.Fiscalization.PosnetOnline.Services.TcpCommunicationService posnetTcpService = new();
					// IPAddress.Parse throws FormatException for a bad address, which the catch
					// below logs before disconnecting.
					if (!await posnetTcpService.InitializeAsync(IPAddress.Parse(settings.PrinterIP), settings.PrinterPort, localIp))
					{
						// Only this branch disposes the transport when the connect returns false.
						posnetTcpService.Dispose();
						return;
					}
					fiscalizationService = new zaltelin.Fiscalization.PosnetOnline.FiscalizationService(posnetTcpService, settings.PageCoding);
					IFiscalizationResult<Dictionary<PTU, VatRate>?>? vatResult = fiscalizationService?.GetVatRatesList();
					SetVatRates(vatResult);
                }
				else if (settings.Protocol == Protocol.Novitus)
				{
					Disconnect();
					zaltelin.Fiscalization.NovitusOnline.Services.TcpCommunicationService tcpService = new zaltelin.Fiscalization.NovitusOnline.Services.TcpCommunicationService();
					if (!await tcpService.InitializeAsync(IPAddress.Parse(settings.PrinterIP), settings.PrinterPort, localIp))
						return;
					fiscalizationService = new zaltelin.Fiscalization.NovitusOnline.FiscalizationService(tcpService, settings.PageCoding);
					IFiscalizationResult<Dictionary<PTU, VatRate>?>? vatResult = fiscalizationService?.GetVatRatesList();
					SetVatRates(vatResult);
                }
				else if (settings.Protocol == Protocol.Elzab)
				{
					Disconnect();
					zaltelin.Fiscalization.ElzabSTX.Services.TCPCommunicationService tcpService = new zaltelin.Fiscalization.ElzabSTX.Services.TCPCommunicationService();
					if (!await tcpService.InitializeAsync(IPAddress.Parse(settings.PrinterIP), settings.PrinterPort, localIp))
						return;
					// The parser instance and the false flag are handed to the Elzab driver as
					// shown.
					fiscalizationService = new zaltelin.Fiscalization.ElzabSTX.FiscalizationService(tcpService, settings.PageCoding, new zaltelin.Fiscalization.ElzabSTX.Services.ResponseParser(), false);
					IFiscalizationResult<Dictionary<PTU, VatRate>?>? vatResult = fiscalizationService?.GetVatRatesList();
					SetVatRates(vatResult);
				}
			}
			catch (Exception ex)
			{
				// Any exception, including from SetVatRates, is logged with the protocol, the
				// driver is torn down and the exception is rethrown to the caller.
				logger.LogError(ex, "Błąd inicjalizacji drukarki. Protokół: {Protocol}", settings.Protocol);
				Disconnect();
				throw;
			}
		}
    }

	/// <summary>
	/// The only place that sets isInitialized; a null result, a failed call or a null or empty
	/// table is logged, triggers Disconnect and throws.
	/// </summary>
	private void SetVatRates(IFiscalizationResult<Dictionary<PTU, VatRate>?>? vatRates)
	{
		if (vatRates is null || !vatRates.Succeded || vatRates.Result is null || vatRates.Result.Count == 0)
		{
			logger.LogError("Nie udało się pobrać tabeli PTU. Protokół: {Protocol}, sukces: {Success}, błąd: {ErrorNumber} {ErrorCode} {ErrorDescription}, odpowiedź: {Response}",
				settings?.Protocol, vatRates?.Succeded, vatRates?.Error?.Number, vatRates?.Error?.Code, vatRates?.Error?.Description, vatRates?.Response);
			Disconnect();
            throw new FiscalPrinterNotInitializedException();
        }
        ptuVatRates = vatRates.Result;
        isInitialized = true;
    }

    /// <summary>
    /// Public and also used internally; repeated calls are harmless because the driver is
    /// null-checked, and listeners are notified only when the state was connected.
    /// </summary>
    public void Disconnect()
    {
        fiscalizationService?.Dispose();
        fiscalizationService = null;
        ptuVatRates = null;
        isInitialized = false;
        UpdateConnectionState(false);
    }

	/// <summary>
	/// Fires the event only on a real change, so consecutive reports of the same state raise
	/// nothing; handlers run synchronously on the calling thread.
	/// </summary>
	private void UpdateConnectionState(bool connected)
	{
		if (isConnected == connected) return;

		isConnected = connected;
		OnConnectionStateChanged?.Invoke();
	}

	private string GetFiscalName(IFiscalReceiptPosition position, PTU ptu)
	{
		if (currentCompanyService.IsTest)
		{
			// In test mode the real name and PTU are ignored and every line prints as TEST plus
			// its VAT code.
			return $"TEST {position.VatRateCode}";
		}

		// Runs of tab, newline, carriage return or pipe characters collapse into a single space.
		string fn = Regex.Replace(position.FiscalName, @"[\t|\n|\r]+", " ");
		// The name is cut to 78 characters for Posnet and 58 for the other protocols, before the
		// PTU suffix is appended, so a 100-character name on Novitus becomes 58 characters plus a
		// space and the PTU text.
		int fnLen = CurrentProtocol.HasValue && CurrentProtocol.Value == Protocol.Posnet 
			? 78 
			: 58;
		if (fn.Length > fnLen) fn = fn.Substring(0, fnLen);
		fn += $" {ptu}";

		return fn;
	}

	private PTU GetPTU(IFiscalReceiptPosition position)
	{
		PTU ptu;

		// ZW always, and NP only when the company setting is Tn, map to the printer's ZW slot; a
		// printer with no ZW slot rejects the line.
		if (position.VatRateCode == "ZW" || (currentCompanyService.VatNpSettings == NonVatPositionSettings.Tn && position.VatRateCode == "NP"))
		{
			if (!ptuVatRates.Any(x => x.Value == VatRate.ZW)) throw new VatRateNotSupportedException($"Drukarka nie obsługuje przesłanej stawki VAT: {position.VatRateCode}");
			ptu = ptuVatRates.First(x => x.Value == VatRate.ZW).Key;
		}
		else if (ptuVatRates.Any(x => x.Value.Value == position.VatRateValue * 100))
			ptu = ptuVatRates.FirstOrDefault(x => x.Value.Value == position.VatRateValue * 100).Key;
		else throw new VatRateNotSupportedException($"Drukarka nie obsługuje przesłanej stawki VAT: {position.VatRateValue * 100.0m}%");

		return ptu;
	}

	#endregion

	#region DISPOSE

	/// <summary>
	/// isDisposed makes repeated calls no-ops; only the disposing path disconnects the printer and
	/// unregisters ConfigChanged.
	/// </summary>
	protected virtual void Dispose(bool disposing)
    {
        if (!isDisposed)
        {
            if (disposing)
            {
                Disconnect();
                eventBus.UnRegister<FiscalPrinterConfigurationChangedNotification>(ConfigChanged);
            }

            isDisposed = true;
        }
    }
    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
    #endregion
}
