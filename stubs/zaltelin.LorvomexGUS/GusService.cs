// Stand-in for zaltelin.LorvomexGUS, the outside client of the GUS company registry (an outside service, not reachable here).
// It answers that the registry can't be reached; it holds no company data.
using zaltelin.LorvomexGUS.Const;
using zaltelin.LorvomexGUS.Interfaces;
using zaltelin.LorvomexGUS.Models;

namespace zaltelin.LorvomexGUS.Const
{
    public enum SearchTypeEnum { Nip }
}

namespace zaltelin.LorvomexGUS.Models
{
    public class Business
    {
        public string Name { get; set; }
        public string NIP { get; set; }
        public string NIPue { get; set; }
        public string Regon { get; set; }
        public string Province { get; set; }
        public string Commune { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string HouseNumber { get; set; }
        public string FlatNumber { get; set; }
        public string PostalCode { get; set; }
        public string PostOffice { get; set; }
    }
}

namespace zaltelin.LorvomexGUS.Interfaces
{
    public interface IGusService
    {
        Task<List<Business>> RetrieveData(SearchTypeEnum searchType, string value);
    }
}

namespace zaltelin.LorvomexGUS
{
    public class GusService : IGusService
    {
        public Task<List<Business>> RetrieveData(SearchTypeEnum searchType, string value)
            => throw new HttpRequestException("Rejestr GUS jest nieosiągalny (stand-in: brak połączenia z usługą GUS)");
    }
}
