/*
 * AutoMapper profile that maps a GUS Business record to the contractor response. Five members are
 * renamed explicitly, such as NIP to Nip and FlatNumber to ApartmentNo, and the rest map by
 * matching names.
 */
using AutoMapper;
using zaltelin.LorvomexGUS.Models;
using Lorvomex.Detal.Server.Application.Features.Contractors.Responses;

namespace Lorvomex.Detal.Server.Infrastructure.MapProfiles;

public class RetrieveContractorsFromGUSQueryProfile: Profile
{
    public RetrieveContractorsFromGUSQueryProfile() 
    {
        CreateMap<Business, RetrieveContractorsFromGUSQueryResponse.Contractor>()
            .ForMember(d => d.Nip, o => o.MapFrom(s => s.NIP))
            .ForMember(d => d.NipUe, o => o.MapFrom(s => s.NIPue))
            .ForMember(d => d.HouseNo, o => o.MapFrom(s => s.HouseNumber))
            .ForMember(d => d.ApartmentNo, o => o.MapFrom(s => s.FlatNumber))
            .ForMember(d => d.PostCode, o => o.MapFrom(s => s.PostalCode));
    }
}
