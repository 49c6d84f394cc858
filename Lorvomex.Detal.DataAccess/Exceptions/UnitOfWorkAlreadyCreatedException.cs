/*
 * Takes no arguments; its message says an open unit of work already exists for the container.
 */
using System;

namespace Lorvomex.Detal.DataAccess.Exceptions
{
    public class UnitOfWorkAlreadyCreatedException : Exception
    {
        public UnitOfWorkAlreadyCreatedException()
            : base("Istnieje już otwarta jednostka pracy dla danego kontenera")
        {

        }
    }
}
