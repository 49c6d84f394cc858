/*
 * Registers AutoMapper maps that turn invoice positions, receipt positions and XML sale positions
 * into the shared PositionData type, matching members by name.
 */
using AutoMapper;
using Lorvomex.Detal.Server.Application.Features.Sales.Commands;
using Lorvomex.Detal.Server.Domain.Sales.Metadata;
using Lorvomex.Detal.Server.Domain.Sales.Ports;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles
{
	public class SaleDocumentProfile : Profile
	{
		public SaleDocumentProfile()
		{
			CreateMap<IssueInvoiceCommand.Position, PositionData>();
			CreateMap<IssueReceiptCommand.Position, PositionData>();
			CreateMap<XmlSalePosition, PositionData>();
		}
	}
}
