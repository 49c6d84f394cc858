/*
 * Contract for an in-process bus keyed by MediatR notification type, such as LoginNotification,
 * with matching register and unregister overloads for synchronous Action and asynchronous Func
 * callbacks, plus an untyped ClearCallbacks.
 */
using MediatR;
using System;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IEventBus
    {
        void Register<T>(Action<T> callback) where T : INotification;

        void Register<T>(Func<T, Task> callback) where T : INotification;

        void ClearCallbacks();

        void UnRegister<T>(Action<T> callback) where T : INotification;
        void UnRegister<T>(Func<T, Task> callback) where T : INotification;
    }
}
