/*
 * Extends MediatR's Mediator so that each publish first runs the callbacks registered on the
 * EventBus and then the regular notification handlers.
 */
using MediatR;
using Lorvomex.Detal.Common.Application.Interfaces;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class EventBusMediator : Mediator
    {
        private readonly EventBus _eventBus;

        public EventBusMediator(IServiceProvider serviceProvider, IEventBus eventBus)
            : base(serviceProvider)
        {
            _eventBus = eventBus as EventBus;
        }

        protected override async Task PublishCore(IEnumerable<NotificationHandlerExecutor> handlerExecutors, INotification notification, CancellationToken cancellationToken)
        {
            // RaiseEvents logs failing bus callbacks itself, so one of them does not stop the
            // handlers that follow.
            await _eventBus.RaiseEvents(notification);

            await base.PublishCore(handlerExecutors, notification, cancellationToken);
        }
    }
}
