/*
 * Contract for an active flag that can be read, set through SetActive and observed via
 * ActiveChanged, whose handlers receive a bool.
 */
using System;

namespace Lorvomex.Detal.Common.Application.Interfaces
{
    public interface IApplicationLifecycleService
    {
        bool IsActive { get; }
        event Action<bool> ActiveChanged;

        void SetActive(bool isActive);
    }
}
