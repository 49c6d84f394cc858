/*
 * Reply to AddNewCompanyCommand carrying only the new company's integer id.
 */
namespace Lorvomex.Detal.Common.Application.Features.Companies.Commands
{
    public class AddNewCompanyCommandResponse
    {
        public int Id { get; set; }
    }
}
