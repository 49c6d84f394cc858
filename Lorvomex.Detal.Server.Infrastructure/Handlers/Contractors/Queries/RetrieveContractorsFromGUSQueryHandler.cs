/*
 * Looks up businesses by NIP through the GUS service. AutoMapper converts each returned Business
 * into the response's Contractor type, and the list is wrapped in a single
 * RetrieveContractorsFromGUSQueryResponse.
 */
using AutoMapper;
using MediatR;
using Lorvomex.Detal.Server.Application.Features.Contractors.Queries;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;
using Lorvomex.Detal.Server.Shared.Wrappers;
using zaltelin.LorvomexGUS.Const;
using zaltelin.LorvomexGUS.Interfaces;
using zaltelin.LorvomexGUS.Models;
using Lorvomex.Detal.Server.Application.Features;


namespace Lorvomex.Detal.Server.Infrastructure.Handlers.Contractors.Queries
{
    public class RetrieveContractorsFromGUSQueryHandler : IRequestHandler<RetrieveContractorsFromGUSQuery, IResult<RetrieveContractorsFromGUSQueryResponse>>
    {
        #region Fields


        private readonly IGusService gusService;
        private readonly IMapper mapper;

        #endregion

        #region Constructor

        public RetrieveContractorsFromGUSQueryHandler(IGusService gusService, IMapper mapper)
        {
            this.gusService = gusService;
            this.mapper = mapper;
        }

        #endregion

        #region Methods

        public async Task<IResult<RetrieveContractorsFromGUSQueryResponse>> Handle(RetrieveContractorsFromGUSQuery request, CancellationToken cancellationToken)
        {
            // The search type is fixed to NIP, so the request's Nip value is the only search key
            // sent.
            List<Business> response = await gusService.RetrieveData(SearchTypeEnum.Nip, request.Nip);
            // Null and an empty list are treated alike and give NOT_FOUND, with the NIP in the
            // message.
            if (response == null || response.Count == 0)
            {
                return Result<RetrieveContractorsFromGUSQueryResponse>.Fail($"Could not find contractors with NIP {request.Nip}", ErrorCode.NOT_FOUND);
            }

            var destination = new List<RetrieveContractorsFromGUSQueryResponse.Contractor>();
            // Mapping is one-to-one and keeps the service's order, so three businesses in give
            // three contractors in the same sequence.
            response.ForEach(x => destination.Add(mapper.Map<RetrieveContractorsFromGUSQueryResponse.Contractor>(x)));


            return Result<RetrieveContractorsFromGUSQueryResponse>.Success(new RetrieveContractorsFromGUSQueryResponse(destination));
        }

        #endregion

    }
}
