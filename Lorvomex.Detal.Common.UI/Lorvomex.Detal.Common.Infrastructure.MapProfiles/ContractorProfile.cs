/*
 * Configures AutoMapper maps for contractors: server responses to ContractorViewModel, the view
 * model to add and update commands, and the view model to and from the receipt Contractor.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Business.Receipt;
using Lorvomex.Detal.Common.UI.ViewModels;
using Lorvomex.Detal.Server.Application.Features.Contractors.Commands;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

namespace Lorvomex.Detal.Common.Infrastructure.MapProfiles;

public class ContractorProfile : Profile
{
    public ContractorProfile()
    {
        this.CreateMap<RetrieveContractorsFromGUSQueryResponse.Contractor, ContractorViewModel>()
        .AfterMap((source, dest) =>
        {
            // Code is derived from the name and cut to 40 characters, so a 55-character name keeps
            // only its first 40; an empty name leaves Code as mapped.
            if (!string.IsNullOrEmpty(dest.Name))
            {
                dest.Code = dest.Name.Length > 40 ? dest.Name.Substring(0, 40) : dest.Name;
            }
        });
        this.CreateMap<ContractorResponse, ContractorViewModel>();

        this.CreateMap<ContractorViewModel, AddContractorCommand>();
        this.CreateMap<ContractorViewModel, UpdateContractorCommand>();

        this.CreateMap<ContractorViewModel, Contractor>().ReverseMap();
    }
}
