using Lorvomex.Detal.Common.Application.Features.Settings.Responses;

namespace Lorvomex.Detal.Common.Application.Features.Settings.Queries
{
    /// <summary>
    /// Setting lookups by row Id, by Guid, by company and Guid, or by company and Code. Every
    /// lookup returns the same response shape.
    /// </summary>
    public class RetrieveSettingByIdQuery : IRequest<IResult<RetrieveSettingQueryResponse>>
    {
        public int Id { get; set; }
    }

    public class RetrieveSettingByGuidQuery : IRequest<IResult<RetrieveSettingQueryResponse>>
    {
        public Guid Guid { get; set; }
    }

    public class RetrieveSettingByCompanyAndGuidQuery : IRequest<IResult<RetrieveSettingQueryResponse>>
    {
        /// <summary>
        /// Nullable, as in the save command, to allow lookup of a setting with no company.
        /// </summary>
        public int? CompanyId { get; set; }
        public Guid Guid { get; set; }
    }

    public class RetrieveSettingByCompanyAndCodeQuery : IRequest<IResult<RetrieveSettingQueryResponse>>
    {
        public int? CompanyId { get; set; }
        public string? Code { get; set; }
    }

    public class RetrieveSettingsByCompanyQuery : IRequest<IResult<RetrieveSettingsByCompanyQueryResponse>>
    {
        public int? CompanyId { get; set; }
    }

    /// <summary>
    /// The four parameterless queries below list choices for device settings: serial ports, page
    /// codings, fiscal protocols and local network interfaces.
    /// </summary>
    public class RetrieveSerialPortsQuery : IRequest<IResult<List<RetrieveSerialPortsQueryResponse>>> { }

    public class RetrievePageCodingQuery : IRequest<IResult<List<RetrievePageCodingQueryResponse>>> { }

    public class RetrieveFiscalProtocolsQuery : IRequest<IResult<List<RetrieveFiscalProtocolsQueryResponse>>> { }

    public class RetrieveLocalInterfacesQuery : IRequest<IResult<List<RetrieveLocalInterfacesQueryResponse>>> { }
}
