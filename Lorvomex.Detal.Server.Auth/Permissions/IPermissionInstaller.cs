/*
 * Declares one install step, generic over a group enum and a permission enum.
 */
using Lorvomex.Detal.Server.Shared.WellKnown;

namespace Lorvomex.Detal.Server.Auth.Permissions
{
    public interface IPermissionInstaller
    {
        void Install<TGroup, TPerm>()
            where TGroup : struct, Enum
            where TPerm : struct, Enum;
    }
}
