/*
 * AutoMapper maps that carry sale documents through one path. A server IssueReceiptCommand or
 * IssueInvoiceCommand becomes an AddNewSaleDocumentCommand, which becomes a stored SaleDocument. A
 * stored SaleDocument becomes a query-response document, which can map back into an
 * IssueReceiptCommand. At each step, nested positions and payments have their own maps so their
 * collections convert too.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Application.Features.Receipts.Commands;
using Lorvomex.Detal.Common.Application.Features.Receipts.Queries;
using Lorvomex.Detal.Common.DAL.DTO;

namespace Lorvomex.Detal.Windows.Infrastructure.MapProfiles
{
    public class ReceiptMapProfile : Profile
    {
        public ReceiptMapProfile()
        {
            CreateMap<AddNewSaleDocumentCommand, SaleDocument>();
            CreateMap<AddNewSaleDocumentCommand.Position, SaleDocument.SaleDocumentPosition>();
            CreateMap<AddNewSaleDocumentCommand.Payment, SaleDocument.SaleDocumentPayment>();
            CreateMap<SaleDocument, GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument>();

            // The receipt's nested Buyer is flattened by hand into BuyerId, BuyerNIP and
            // BuyerPESEL; with no buyer, the null-conditional leaves all three null.
            CreateMap<Server.Application.Features.Sales.Commands.IssueReceiptCommand, AddNewSaleDocumentCommand>().AfterMap((x, y) =>
            {
                y.BuyerId = x.Buyer?.Id;
                y.BuyerNIP = x.Buyer?.Nip;
                y.BuyerPESEL = x.Buyer?.Pesel;
            });
            CreateMap<Server.Application.Features.Sales.Commands.IssueReceiptCommand.Position, AddNewSaleDocumentCommand.Position>();
            CreateMap<Server.Application.Features.Sales.Commands.IssueReceiptCommand.Payment, AddNewSaleDocumentCommand.Payment>();

            // Rebuilds a Contractor from the flat buyer fields. One is created even when all three
            // fields are null, so Buyer is never null after this map.
            CreateMap<GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument, Server.Application.Features.Sales.Commands.IssueReceiptCommand>().AfterMap((x, y) =>
            {
                y.Buyer = new Server.Application.Features.Sales.Commands.IssueReceiptCommand.Contractor()
                {
                    Id = x.BuyerId,
                    Nip = x.BuyerNIP,
                    Pesel = x.BuyerPESEL
                };
            });
            CreateMap<GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Position, Server.Application.Features.Sales.Commands.IssueReceiptCommand.Position>();
            CreateMap<GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Payment, Server.Application.Features.Sales.Commands.IssueReceiptCommand.Payment>();

            CreateMap<SaleDocument.SaleDocumentPosition, GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Position>();
            CreateMap<SaleDocument.SaleDocumentPayment, GetAllSaleDocumentsByStateForCurrentCompanyQuery.Response.SaleDocument.Payment>();

            // This AfterMap copies only the buyer's Id from the invoice's nested Buyer.
            CreateMap<Server.Application.Features.Sales.Commands.IssueInvoiceCommand, AddNewSaleDocumentCommand>().AfterMap((x, y) =>
            {
                y.BuyerId = x.Buyer?.Id;
            });
            CreateMap<Server.Application.Features.Sales.Commands.IssueInvoiceCommand.Position, AddNewSaleDocumentCommand.Position>();
            CreateMap<Server.Application.Features.Sales.Commands.IssueInvoiceCommand.Payment, AddNewSaleDocumentCommand.Payment>();
        }
    }
}
