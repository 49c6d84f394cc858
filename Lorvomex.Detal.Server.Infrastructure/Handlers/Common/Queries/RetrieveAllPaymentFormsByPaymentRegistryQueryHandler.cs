/*
 * Lists the payment forms tied to one payment registry. The registry id from the request is passed
 * as an Int SQL parameter to a stored procedure, and each returned row is mapped to a PaymentForm
 * with its Id, Name and Days. The result is wrapped as a success whether or not any rows came
 * back.
 */
using MediatR;

using Lorvomex.Detal.Server.Application.Features.Common.Queries;
using Lorvomex.Detal.Server.Application.Features.Common.Responses;
using Lorvomex.Detal.Server.Domain.Common.Data;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;

using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Common.Queries
{
	public class RetrieveAllPaymentsFormsByPaymentRegistryQueryHandler : IRequestHandler<RetrieveAllPaymentFormsByPaymentRegistryQuery, IResult<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>>
	{
		private readonly DapperRepository dapperRepository;

		public RetrieveAllPaymentsFormsByPaymentRegistryQueryHandler(DapperRepository dapperRepository)
		{
			this.dapperRepository = dapperRepository;
		}

		public async Task<IResult<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>> Handle(RetrieveAllPaymentFormsByPaymentRegistryQuery request, CancellationToken cancellationToken)
		{
			// The name @PaymentRegistryId must match the stored procedure's parameter.
			// AddParameter appends it to a new list, which is then handed to the repository call.
			IList<SqlParameter> sqlParameters = new List<SqlParameter>().AddParameter(new("@PaymentRegistryId", SqlDbType.Int) { Value = request.PaymentRegistryId });
			var parymentForms = await this.dapperRepository.RetrieveListAsync<RetrieveAllPaymentFormsQueryDto>("pos.RetrieveAllPaymentFormsByPaymentRegistryQuery", sqlParameters);
			// A null result from the repository yields a response holding a null list, and an
			// empty result yields an empty list; Days is copied from the row unchanged.
			var response = new RetrieveAllPaymentFormsByPaymentRegistryQueryReponse(parymentForms?.Select(x => new RetrieveAllPaymentFormsByPaymentRegistryQueryReponse.PaymentForm
			{
				Id = x.Id,
				Name = x.Name,
				Days = x.Days
			})
			.ToList());

			return await Result<RetrieveAllPaymentFormsByPaymentRegistryQueryReponse>.SuccessAsync(response);
		}
	}
}
