/*
 * Keeps a list of notification callbacks, sync or async, which EventBusMediator runs on each
 * MediatR publish through RaiseEvents. Registration and removal lock the list.
 */
using MediatR;
using Microsoft.Extensions.Logging;
using Lorvomex.Detal.Common.Application.Interfaces;
using System.Linq.Expressions;

namespace Lorvomex.Detal.Common.Infrastructure.Services
{
    public class EventBus : IEventBus
    {
        /// <summary>
        /// Holds both kinds of delegate. The same callback registered twice runs twice, and each
        /// UnRegister removes one registration with an equal delegate.
        /// </summary>
        private readonly List<Delegate> actions = [];

        private readonly ILogger<EventBus> _logger;

        public EventBus(ILogger<EventBus> logger)
        {
            _logger = logger;
        }

        public void Register<T>(Action<T> callback) where T : INotification
        {
            lock (actions)
            {
                actions.Add(callback);
            }
        }

        public void Register<T>(Func<T, Task> callback) where T : INotification
        {
            lock (actions)
            {
                actions.Add(callback);
            }
        }

        public void UnRegister<T>(Action<T> callback) where T : INotification
        {
            lock (actions)
            {
                actions.Remove(callback);
            }
        }

        public void UnRegister<T>(Func<T, Task> callback) where T : INotification
        {
            lock (actions)
            {
                actions.Remove(callback);
            }
        }

        public void ClearCallbacks()
        {
            lock (actions)
            {
                actions.Clear();
            }
        }

        /// <summary>
        /// Runs the callbacks one at a time on a snapshot of the list, so a callback may register
        /// or unregister while it runs. A callback fires only if its delegate type is exactly
        /// Action or Func of the notification's runtime type, so one registered for a base type or
        /// interface is skipped. Errors are logged per callback and the loop continues; a
        /// synchronous throw arrives wrapped in a TargetInvocationException by DynamicInvoke.
        /// </summary>
        internal async Task RaiseEvents<T>(T args) where T : INotification
        {
            var actionType = typeof(Action<>).MakeGenericType(args.GetType());
            var asyncActionType = typeof(Func<,>).MakeGenericType(args.GetType(), typeof(Task));

            foreach (var action in actions.ToList())
            {
                if (action.GetType() == actionType)
                {
                    try
                    {
                        action.DynamicInvoke(args);
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Wystąpił błąd podczas obsługi eventu typu " + actionType.Name);
                    }
                }
                else if (action.GetType() == asyncActionType)
                {
                    try
                    {
                        await (action.DynamicInvoke(args) as Task)!;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError(ex, "Wystąpił błąd podczas obsługi eventu typu " + asyncActionType.Name);
                    }
                }
            }
        }


    }
}
