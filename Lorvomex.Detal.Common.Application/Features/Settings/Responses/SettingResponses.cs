using System.Net;
using Lorvomex.Detal.Common.Application.Models;
using zaltelin.Fiscalization.Abstractions.Enums;

namespace Lorvomex.Detal.Common.Application.Features.Settings.Responses
{
    public class RetrieveSettingQueryResponse
    {
        public int Id { get; set; }
        public int? CompanyId { get; set; }
        public string? Code { get; set; }
        public Guid Guid { get; set; }
        public bool? ValueBool { get; set; }
        public DateTime? ValueDateTime { get; set; }
        public decimal? ValueDecimal { get; set; }
        public int? ValueInt { get; set; }
        public string? ValueString { get; set; }
    }

    /// <summary>
    /// All settings of one company in a single response.
    /// </summary>
    public class RetrieveSettingsByCompanyQueryResponse
    {
        public IReadOnlyList<Setting> Settings { get; }

        public RetrieveSettingsByCompanyQueryResponse(IReadOnlyList<Setting> settings)
        {
            // A null list becomes an empty one, so Settings is never null.
            Settings = settings ?? new List<Setting>();
        }

        /// <summary>
        /// Same fields as the single-setting response.
        /// </summary>
        public class Setting : RetrieveSettingQueryResponse { }
    }

    public record RetrieveSerialPortsQueryResponse(string PortName);

    public class RetrievePageCodingQueryResponse
    {
        public string? CodingName { get; set; }
        /// <summary>
        /// PageCoding and Protocol are value-type enums, so an unset entry holds their zero member.
        /// </summary>
        public PageCoding PageCoding { get; set; }
    }

    public class RetrieveFiscalProtocolsQueryResponse
    {
        public string? FriendlyName { get; set; }
        public Protocol Protocol { get; set; }
    }

    public class RetrieveLocalInterfacesQueryResponse
    {
        public Guid InterfaceID { get; set; }
        public string? InterfaceName { get; set; }
        /// <summary>
        /// Nullable because an interface may have no address.
        /// </summary>
        public IPAddress? IPAddress { get; set; }
    }
}
