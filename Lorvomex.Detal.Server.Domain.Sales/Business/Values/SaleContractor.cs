/*
 * Mutable holder for a contractor's identity and address, returned by
 * ISaleDocumentRepository.RetrieveContractorAsync; every string property starts as empty rather
 * than null, so a new instance needs no null checks.
 */
namespace Lorvomex.Detal.Server.Domain.Sales.Business.Values
{
    public class SaleContractor
    {
        public int Id { get; set; }
        public string Code { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public string Nip { get; set; } = string.Empty;
        public string PostCode { get; set; } = string.Empty;
        public string City { get; set; } = string.Empty;
        public string Street { get; set; } = string.Empty;
        public string HouseNo { get; set; } = string.Empty;
        public string ApartmentNo { get; set; } = string.Empty;
        public string Country { get; set; } = string.Empty;
    }
}
