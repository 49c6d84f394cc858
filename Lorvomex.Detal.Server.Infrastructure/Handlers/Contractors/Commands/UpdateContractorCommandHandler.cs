/*
 * Updates an existing contractor by merging the command fields into its stored XML record. After
 * the user check, the current record is loaded as an XDocument. A new Contractor domain object is
 * built from the request, and the factory's Update combines the old document with it before the
 * repository saves the result. The handler then re-reads the contractor through
 * RetrieveContractorByIdQuery on the mediator and returns that response, so callers see the stored
 * state.
 */
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Auth.Services;
using Lorvomex.Detal.Server.Domain.Contractors.Business;
using Lorvomex.Detal.Server.Domain.Contractors.Factories;
using Lorvomex.Detal.Server.Domain.Contractors.Repositories;
using Lorvomex.Detal.Server.Infrastructure.Cache;
using Lorvomex.Detal.Server.Shared.Wrappers;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Xml.Linq;
using Lorvomex.Detal.Server.Application.Features;

namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Commands
{
	public class UpdateContractorCommandHandler : IRequestHandler<UpdateContractorCommand, IResult<ContractorResponse>>
	{

		private readonly ContractorRepository contractorRepository;
		private readonly IContractorFactory contractorFactory;
		private readonly IMediator mediator;
		private readonly ICommonCache commonCache;
		private readonly ICurrentAppUserService currentAppUserService;

		public UpdateContractorCommandHandler(ContractorRepository contractorRepository, IContractorFactory contractorFactory,
			IMediator mediator, ICommonCache commonCache, ICurrentAppUserService currentAppUserService
			)
		{
			this.contractorRepository = contractorRepository;
			this.contractorFactory = contractorFactory;
			this.mediator = mediator;
			this.commonCache = commonCache;
			this.currentAppUserService = currentAppUserService;
		}

		public async Task<IResult<ContractorResponse>> Handle(UpdateContractorCommand request, CancellationToken cancellationToken)
		{
            var theUser = currentAppUserService.User()!;

            if (theUser == null)
			{
				return Result<ContractorResponse>.Fail("Unable to authenticate user", ErrorCode.UNAUTHORIZED);
			}

			// The old document is loaded first because both the code copied below and the factory
			// merge need it.
			XDocument xOldContractor = await contractorRepository.RetrieveContractorAsync(request.Id, theUser.Id);

			// A missing id yields a NOT_FOUND failure here, before settings are read or anything
			// is written.
			if (!await contractorRepository.IsExist(request.Id))
			{
				return Result<ContractorResponse>.Fail($"Could not find contractor with Id {request.Id}", ErrorCode.NOT_FOUND);
			}

			var settings = await commonCache.GetSettings();

			if (settings == null)
			{
				return Result<ContractorResponse>.Fail("Settings are not initialized", ErrorCode.SETTINGS_NOT_INIT);
			}

			var contractorBusiness = new Contractor(request.ContractorKindType, request.FirstName, request.Surname, request.Name, request.Regon, request.Pesel, request.Nip);
			// The stored record's Shortcut value is carried over as the code, so an update keeps
			// the existing code. This line throws when the Contractor or Shortcut element is
			// absent.
			contractorBusiness.SetCode(xOldContractor.Element("Contractor")!.Element("Shortcut")!.Value);
			contractorBusiness.SetAddress(request.Name, request.Name, request.Street, request.HouseNo, request.ApartmentNo, request.City, request.PostCode, request.PostOffice, request.Province, request.Country);
			contractorBusiness.SetSalePirceType(settings.GetSalePriceType(LorvomexEnums.SalePriceType.PLN));
			contractorBusiness.SetContactPerson(request.Email, request.Phone);



			// The factory takes both the stored document and the rebuilt object and produces the
			// document that gets saved.
			XDocument contractor = contractorFactory.Update(xOldContractor, contractorBusiness);

            await contractorRepository.UpdateContractorAsync(contractor, theUser.Id, theUser.Guid);

            // Unlike the create handler, this handler passes the cancellation token on to the
            // lookup.
            var getContractorResponse = await mediator.Send(new RetrieveContractorByIdQuery(request.Id), cancellationToken);


			if (!getContractorResponse.IsSuccess)
			{
				return Result<ContractorResponse>.Fail("Could not find created contractor", ErrorCode.CONTRACTOR_OBJECT_NOT_FOUND);
			}

			return getContractorResponse;

		}
	}
}
