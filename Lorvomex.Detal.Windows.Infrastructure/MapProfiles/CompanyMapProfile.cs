/*
 * AutoMapper profile mapping the Company DTO to the list-item and single-company query responses,
 * and the add-company command onto a new Company.
 */
using AutoMapper;
using Lorvomex.Detal.Common.Application.Features.Companies.Commands;
using Lorvomex.Detal.Common.Application.Features.Companies.Responses;
using Lorvomex.Detal.Common.DAL.DTO;

namespace Lorvomex.Detal.Windows.Infrastructure.MapProfiles
{
    public class CompanyMapProfile : Profile
    {
        public CompanyMapProfile()
        {
            CreateMap<Company, RetrieveAllCompaniesQueryReponse.Company>();
            CreateMap<Company, RetrieveCompanyQueryReponse>();
            CreateMap<AddNewCompanyCommand, Company>();
        }
    }
}
