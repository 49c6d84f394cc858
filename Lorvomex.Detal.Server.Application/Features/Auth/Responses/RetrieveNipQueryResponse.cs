/*
 * Result of RetrieveNipQuery, a single Nip string set once in the constructor.
 */
namespace Lorvomex.Detal.Server.Application.Features.Auth.Responses
{
    public class RetrieveNipQueryResponse
    {
        public string Nip { get; }

        public RetrieveNipQueryResponse(string nip)
        {
            Nip = nip;
        }
    }
}
