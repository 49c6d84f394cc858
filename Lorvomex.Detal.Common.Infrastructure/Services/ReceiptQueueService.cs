/*
 * Keeps an in-memory queue of sale receipts and sends them one at a time through the mediator on
 * an eight-second timer, writing each outcome back to the stored sale document. When a company
 * logs on while the application is active, start reloads documents stored as queued and then those
 * stored as error, maps them to receipt commands and enqueues them. EnqueueReceipt adds a new
 * receipt only after saving it as queued. doWork takes the head of the queue and proceddDocument
 * issues it and writes its send state; a failed item goes back to the tail. The _working flag is
 * shared by start, doWork and the log-off handler so loading, sending and clearing do not overlap,
 * and log-off, background mode and disposal stop the timer.
 */
using AutoMapper;
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Features.Receipts;
using Lorvomex.Detal.Common.Application.Features.Receipts.Commands;
using Lorvomex.Detal.Common.Application.Features.Receipts.Queries;
using Lorvomex.Detal.Common.Application.Interfaces;
using Lorvomex.Detal.Common.Application.WellKnown;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Application.Features.Sales.Responses;
using Lorvomex.Detal.Server.Shared.WellKnown;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Collections.Concurrent;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    /// <summary>
    /// Implements both disposal interfaces; each one goes through the shared BeginDispose guard, so
    /// only the first call unsubscribes the events and disposes the timer.
    /// </summary>
    public class ReceiptQueueService
        : IReceiptQueueService,
            IDisposable,
            IAsyncDisposable
    {
        private readonly IMediator _mediator;
        private readonly ILogger<ReceiptQueueService> _logger;
        private readonly ICurrentCompanyService _currentCompanyService;
        /// <summary>
        /// Created without a due time, so it does not fire until ChangeWorkTimer sets one; log-on
        /// and return to the foreground set due time and period to eight seconds, and log-off or
        /// background mode set both to infinite.
        /// </summary>
        private readonly System.Threading.Timer _workTimer;
        private readonly IMapper _mapper;
        private readonly IApplicationLifecycleService _applicationLifecycleService;
        /// <summary>
        /// Zero while live, one once BeginDispose has run; it is written with Interlocked and read
        /// through IsDisposed so event handlers and timer callbacks see disposal.
        /// </summary>
        private int _isDisposed;

        public ReceiptQueueService(
            IMediator mediator,
            ILogger<ReceiptQueueService> logger,
            ICurrentCompanyService currentCompanyService,
            IMapper mapper,
            IApplicationLifecycleService applicationLifecycleService
        )
        {
            _mediator = mediator;
            _logger = logger;
            _currentCompanyService = currentCompanyService;
            _applicationLifecycleService = applicationLifecycleService;
            receiptQueue = new ConcurrentQueue<ReceiptQueueModel>();
            _workTimer = new System.Threading.Timer(_ =>
            {
                // Blocks the timer's thread-pool thread until one doWork pass finishes; doWork
                // returns at once if a load or send already holds _working, so overlapping ticks
                // do nothing.
                Task.WaitAll(doWork());
            });

            // The timer is only started from these handlers, so nothing is sent until a log-on
            // happens while the application is active.
            _currentCompanyService.OnLoggedOn += _currentCompanyService_OnLoggedOn;
            _currentCompanyService.OnLoggedOff += _currentCompanyService_OnLoggedOff;
            _applicationLifecycleService.ActiveChanged += ApplicationLifecycleService_ActiveChanged;
            _mapper = mapper;
        }

        private bool IsDisposed => Volatile.Read(ref _isDisposed) != 0;

        private async Task _currentCompanyService_OnLoggedOff()
        {
            if (IsDisposed)
                return;

            ChangeWorkTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            // Polls every 10 ms until a running load or send has finished, so the queue is cleared
            // only after the in-flight item has been issued or put back.
            while (_working)
            {
                await Task.Delay(10);
            }

            // Drops pending items from memory only; their stored documents keep their send state,
            // so the next log-on reloads them through start.
            receiptQueue.Clear();
        }

        private async Task _currentCompanyService_OnLoggedOn()
        {
            if (IsDisposed)
                return;

            // In background mode the timer stays stopped and nothing is loaded; returning to the
            // foreground later restarts the timer but does not call start.
            if (_applicationLifecycleService.IsActive)
            {
                ChangeWorkTimer(TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8));
                // The first tick comes eight seconds after this; if start is still loading then,
                // doWork sees _working and skips that tick.
                await start();
            }
        }
        private readonly ConcurrentQueue<ReceiptQueueModel> receiptQueue;
        /// <summary>
        /// True while start is loading or doWork is sending; doWork checks it to skip a tick and
        /// the log-off handler polls it.
        /// </summary>
        private bool _working;

        private async Task start()
        {
            try
            {
                _working = true;
                var queuedResult = await _mediator.Send(
                    new GetAllSaleDocumentsByStateForCurrentCompanyQuery(
                        SaleDocumentSendState.StatusQueued
                    )
                );

                var newResult = await _mediator.Send(
                    new GetAllSaleDocumentsByStateForCurrentCompanyQuery(
                        SaleDocumentSendState.StatusError
                    )
                );
                // Queued documents are enqueued before error documents, so receipts never
                // attempted are tried first; a failed query just skips its group.
                if (queuedResult.IsSuccess)
                {
                    foreach (
                        GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument
                            element in queuedResult.Data.SaleDocuments
                    )
                    {
                        foreach (
                            GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Payment payment in element.Payments
                        )
                        {
                            // Credit card payments on reloaded documents are rewritten in place to
                            // AnyOther before mapping; payments of other types pass through
                            // unchanged.
                            if (
                                payment.PaymentType
                                == GetAllSaleDocumentsByStateForCurrentCompanyQuery
                                    .Response
                                    .PaymentType
                                    .CreditCard
                            )
                                payment.PaymentType =
                                    GetAllSaleDocumentsByStateForCurrentCompanyQuery
                                        .Response
                                        .PaymentType
                                        .AnyOther;
                        }
                        // The stored document id travels with the command so proceddDocument can
                        // update the matching sale document.
                        var issueReceiptCommand = _mapper.Map<IssueReceiptCommand>(element);
                        receiptQueue.Enqueue(
                            new ReceiptQueueModel()
                            {
                                CurrentState = SaleDocumentSendState.StatusQueued,
                                ReceiptModel = issueReceiptCommand,
                                Id = element.Id
                            }
                        );
                    }
                }

                // Documents left in error are retried along with the queued ones; their queue
                // entry records StatusError as CurrentState.
                if (newResult.IsSuccess)
                {
                    foreach (
                        GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument
                            element in newResult.Data.SaleDocuments
                    )
                    {
                        foreach (
                            GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Payment payment in element.Payments
                        )
                        {
                            if (
                                payment.PaymentType
                                == GetAllSaleDocumentsByStateForCurrentCompanyQuery
                                    .Response
                                    .PaymentType
                                    .CreditCard
                            )
                                payment.PaymentType =
                                    GetAllSaleDocumentsByStateForCurrentCompanyQuery
                                        .Response
                                        .PaymentType
                                        .AnyOther;
                        }
                        var issueReceiptCommand = _mapper.Map<IssueReceiptCommand>(element);
                        receiptQueue.Enqueue(
                            new ReceiptQueueModel()
                            {
                                CurrentState = SaleDocumentSendState.StatusError,
                                ReceiptModel = issueReceiptCommand,
                                Id = element.Id
                            }
                        );
                    }
                }
            }
            catch (ObjectDisposedException) when (IsDisposed) { }
            finally
            {
                // Reset even when a query or mapping throws; otherwise every later doWork would
                // skip and the log-off wait would never end.
                _working = false;
            }
        }

        private async Task doWork()
        {
            // Skipped after disposal, in background mode, or while another load or send holds
            // _working, so at most one item is processed per tick.
            if (IsDisposed || !_applicationLifecycleService.IsActive || _working)
                return;
            try
            {
                _working = true;
                // Takes only the head item; with the eight-second period, five queued receipts
                // need about forty seconds to drain if all succeed.
                if (receiptQueue.TryDequeue(out var _element))
                {
                    if (!(await proceddDocument(_element)))
                    {
                        // A failed item goes to the tail, so it is retried after the rest of the
                        // queue instead of blocking it; there is no retry limit.
                        receiptQueue.Enqueue(_element);
                    }
                }
            }
            catch (ObjectDisposedException) when (IsDisposed) { }
            finally
            {
                _working = false;
            }
        }

        private void ApplicationLifecycleService_ActiveChanged(bool isActive)
        {
            if (IsDisposed)
                return;
            // Pausing only changes the timer; the queue contents and any pass already running are
            // left as they are.
            if (!isActive)
            {
                _logger.LogInformation(
                    "Wstrzymanie obsługi kolejki paragonów na czas działania aplikacji w tle"
                );
                ChangeWorkTimer(Timeout.InfiniteTimeSpan, Timeout.InfiniteTimeSpan);
            }
            else
            {
                // Resumes only when a company is logged on; otherwise the next log-on starts the
                // timer.
                if (_currentCompanyService.LoggedOn)
                {
                    _logger.LogInformation(
                        "Wznowienie obsługi kolejki paragonów po wybudzeniu aplikacji"
                    );
                    ChangeWorkTimer(TimeSpan.FromSeconds(8), TimeSpan.FromSeconds(8));
                }
            }
        }

        /// <summary>
        /// Issues one receipt and records the outcome on its sale document: StatusSend with the
        /// returned Guid on success, StatusError otherwise. Returns whether the receipt itself
        /// succeeded, whatever happened to the state update.
        /// </summary>
        private async Task<bool> proceddDocument(ReceiptQueueModel elementToProceed)
        {
            {
                try
                {
                    // Payment-card lines with no additional payment method get the company's first
                    // additional method id, or null when the company has none; lines that already
                    // have one are left unchanged.
                    if(elementToProceed.ReceiptModel.Payments.Any(x => x.PaymentType == AppEnums.PaymentType.PaymentCard && !x.AdditionalPaymentMethodId.HasValue))
                    {
                        foreach (var item in elementToProceed.ReceiptModel.Payments)
                        {
                            if (item.PaymentType == AppEnums.PaymentType.PaymentCard && !item.AdditionalPaymentMethodId.HasValue)
                            {
                                item.AdditionalPaymentMethodId = _currentCompanyService.AdditionalPaymentMethods.FirstOrDefault()?.Id;
                            }
                        }
                    }
                    var resultReceipt = await _mediator.Send(elementToProceed.ReceiptModel);
                    UpdateSaleDocumentCommand command =
                        !resultReceipt.IsSuccess
                            ? new UpdateSaleDocumentCommand(
                                elementToProceed.Id,
                                SaleDocumentSendState.StatusError,
                                null
                            )
                            : new UpdateSaleDocumentCommand(
                                elementToProceed.Id,
                                SaleDocumentSendState.StatusSend,
                                resultReceipt.Data?.Guid
                            );
                    var updateResult = await _mediator.Send(command);
                    // A failed state update is only logged and does not change the return value,
                    // so a sent receipt is not re-enqueued even if its new state was not saved.
                    if (!updateResult.IsSuccess)
                        _logger.LogCritical(
                            $"Nie udało się zapisać statusu {command.NewSendState} dla dokumentu o id {elementToProceed.Id}"
                        );

                    return resultReceipt.IsSuccess;
                }
                catch (Exception)
                {
                    // Any exception from issuing or updating lands here; the document is marked as
                    // error inside a separate try, so a second failure is only logged and the
                    // method still returns false for a retry.
                    UpdateSaleDocumentCommand command = new UpdateSaleDocumentCommand(
                        elementToProceed.Id,
                        SaleDocumentSendState.StatusError,
                        null
                    );
                    try
                    {
                        var updateResult = await _mediator.Send(command);
                        if (!updateResult.IsSuccess)
                            _logger.LogCritical(
                                $"Nie udało się zapisać statusu {command.NewSendState} dla dokumentu o id {elementToProceed.Id}"
                            );
                    }
                    catch (Exception x)
                    {
                        _logger.LogCritical(
                            x,
                            $"Nie udało się zapisać statusu {command.NewSendState} dla dokumentu o id {elementToProceed.Id}"
                        );
                    }

                    return false;
                }
            }
        }

        /// <summary>
        /// Saves the receipt as a new sale document in state queued before enqueuing it, so the
        /// stored id is known and a later log-on can reload it; if saving fails or throws, nothing
        /// is enqueued and false is returned.
        /// </summary>
        public async Task<bool> EnqueueReceipt(IssueReceiptCommand command)
        {
            try
            {
                AddNewSaleDocumentCommand addNewCommand = _mapper.Map<AddNewSaleDocumentCommand>(
                    command
                );
                addNewCommand.State = SaleDocumentSendState.StatusQueued;
                var addNewDBResult = await _mediator.Send(addNewCommand);

                if (!addNewDBResult.IsSuccess)
                    return false;

                receiptQueue.Enqueue(
                    new ReceiptQueueModel()
                    {
                        Id = addNewDBResult.Data.Id,
                        CurrentState = SaleDocumentSendState.StatusQueued,
                        ReceiptModel = command
                    }
                );
                return true;
            }
            catch (Exception x)
            {
                _logger.LogError(x, null);
                return false;
            }
        }

        /// <summary>
        /// A point-in-time count from the concurrent queue; it can change while the caller reads
        /// it.
        /// </summary>
        public int ElementsInQueue { get => receiptQueue.Count; }

        /// <summary>
        /// Swallows ObjectDisposedException only once disposal has begun, so a handler racing with
        /// Dispose does not throw; other exceptions propagate.
        /// </summary>
        private void ChangeWorkTimer(TimeSpan dueTime, TimeSpan period)
        {
            try
            {
                _workTimer.Change(dueTime, period);
            }
            catch (ObjectDisposedException) when (IsDisposed) { }
        }

        public void Dispose()
        {
            if (!BeginDispose())
                return;

            _workTimer.Dispose();
        }

        public async ValueTask DisposeAsync()
        {
            if (!BeginDispose())
                return;
            await _workTimer.DisposeAsync();
        }

        private bool BeginDispose()
        {
            // Interlocked.Exchange lets only the first of Dispose, DisposeAsync or any repeated
            // call pass; later calls return false and skip disposing the timer.
            if (Interlocked.Exchange(ref _isDisposed, 1) != 0)
                return false;

            // Unsubscribing keeps later log-on, log-off and activity events from touching the
            // disposed timer.
            _currentCompanyService.OnLoggedOn -= _currentCompanyService_OnLoggedOn;
            _currentCompanyService.OnLoggedOff -= _currentCompanyService_OnLoggedOff;
            _applicationLifecycleService.ActiveChanged -= ApplicationLifecycleService_ActiveChanged;
            return true;
        }
    }

    /// <summary>
    /// Pairs a receipt command with the id of its stored sale document and the send state it was
    /// queued with.
    /// </summary>
    public class ReceiptQueueModel
    {
        public SaleDocumentSendState CurrentState { get; set; }
        public IssueReceiptCommand ReceiptModel { get; set; }
        public int Id { get; set; }
    }
}
