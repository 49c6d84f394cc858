/*
 * Assigns a client card to a contractor through two stored procedures run via the Dapper
 * repository. The first reports whether the card number already belongs to a contractor, and the
 * second, which makes the assignment, runs only when it does not. An unauthenticated caller is
 * refused before either procedure runs.
 */
using AutoMapper;
using Dapper;
using MediatR;
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Shared.Wrappers;
using System.Data;
using System.Data.SqlClient;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Commands
{
	internal class UpdateClientCardCommandHandler : IRequestHandler<UpdateContractorClientCardCommand, IResult>
	{
		private readonly DapperRepository dapperRepository;
		private readonly ICurrentAppUserService currentAppUserService;

		public UpdateClientCardCommandHandler(DapperRepository dapperRepository, ICurrentAppUserService currentAppUserService)
		{
			this.dapperRepository = dapperRepository;
			this.currentAppUserService = currentAppUserService;
		}

		public async Task<IResult> Handle(UpdateContractorClientCardCommand request, CancellationToken cancellationToken)
		{

			if (currentAppUserService.User() == null)
			{
				return Result<ContractorResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
			}


			List<SqlParameter> parameters = new List<SqlParameter>()
					.AddParameter(new SqlParameter("@CardNumber", SqlDbType.NVarChar) { Value = request.CardNumber });
			// The check runs synchronously and returns a single int. A value of 1 means the card
			// is taken, and any other value lets the update go ahead.
			int result = dapperRepository.ExecuteProcedure<int>("pos.ClientCards_IsAssignToContractor", parameters);

			if (result == 1)
				return Result.Fail("Card is alredy assign to contractor", ErrorCode.CLIENT_CARD_ALREADY_IN_USE);


			// The parameter list is rebuilt rather than extended, because the update procedure
			// takes the card number together with the contractor id.
			parameters = new List<SqlParameter>()
					.AddParameter(new SqlParameter("@CardNumber", SqlDbType.NVarChar) { Value = request.CardNumber })
					.AddParameter(new SqlParameter("@ContractorId", SqlDbType.NVarChar) { Value = request.ContractorId });
			await dapperRepository.ExecuteProcedureAsync("pos.UpdateClientCardCommand", parameters);
			return Result.Success();
		}
	}
}
