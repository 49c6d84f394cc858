/*
 * Immutable MediatR command carrying an optional transaction GUID plus the service and POI
 * identifiers of an Adyen terminal transaction to be saved.
 */
using MediatR;

using Lorvomex.Detal.Server.Shared.Wrappers;

namespace Lorvomex.Detal.Server.Application.Features.Payments.Commands
{
    public class SaveAdyenTerminalTransactionCommand : IRequest<IResult>
    {
        public SaveAdyenTerminalTransactionCommand(Guid? TransactionGuid, string serviceId, string poiId)
        {
            // The parameter has the same name as the property, so this. is required; without it
            // the value would be assigned back to the parameter and the property would stay null.
            this.TransactionGuid = TransactionGuid;
            ServiceId = serviceId;
            PoiId = poiId;
        }
        public Guid? TransactionGuid { get; }
        public string ServiceId { get; }
        public string PoiId { get; }
    }
}
