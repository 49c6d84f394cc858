/*
 * Flat, settable response for a single company: id, API address, name, default login and
 * workstation id, with nullable strings.
 */
namespace Lorvomex.Detal.Common.Application.Features.Companies.Responses
{
    public class RetrieveCompanyQueryReponse
    {
        public int Id { get; set; }
        public string? APIAddress { get; set; }
        public string? Name { get; set; }
        public string? DefaultLogin { get; set; }
        public int WorkstationId { get; set; }
    }
}
