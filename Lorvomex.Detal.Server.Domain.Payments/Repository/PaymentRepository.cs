/*
 * Persists a sale document payment through the injected Dapper repository by running one stored
 * procedure. Characteristics must already be applied to the payment, because document type, series
 * and registry are sent as they are and are otherwise 0.
 */
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Domain.Payments.Business;
using System.Threading.Tasks;
using System.Collections.Generic;

using static Lorvomex.Detal.DataAccess.Extensions.SqlParameterExt;

namespace Lorvomex.Detal.Server.Domain.Payments.Repository;

public class PaymentRepository : IPaymentRepository
{
    private readonly IDapperRepository dapperRepository;

    public PaymentRepository(IDapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    public Task IssueAsync(SaleDocumentPayment payment)
    {
        // Each name must match a parameter of the procedure. Description is sent as NVarChar from
        // an object-typed property, so its runtime value is passed unchanged.
        var parameters = new List<System.Data.SqlClient.SqlParameter>()
            .AddParameter("@SaleId", System.Data.SqlDbType.Int, payment.SaleDocumentId)
            .AddParameter("@DocumentTypeId", System.Data.SqlDbType.Int, payment.DocumentType)
            .AddParameter("@DocumentSerieId", System.Data.SqlDbType.Int, payment.DocumentSerie)
            .AddParameter("@PaymentRegistryId", System.Data.SqlDbType.Int, payment.PaymentRegistry)
            .AddParameter("@PaymentValue", System.Data.SqlDbType.Decimal, payment.PaymentValue)
            .AddParameter("@UserId", System.Data.SqlDbType.Int, payment.UserId)
            .AddParameter("@Description", System.Data.SqlDbType.NVarChar, payment.Description)

            ;


        // The task is returned without awaiting, so a procedure failure surfaces where the caller
        // awaits it.
        return dapperRepository.ExecuteProcedureAsync("[pos].[PublishReceiptCommand_SettlePayment]", parameters);
    }
    

}
