using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;

namespace Lorvomex.Detal.Common.Infrastructure.Interfaces
{
    /// <summary>
    /// Provides client-side diagnostic artifacts.
    /// </summary>
    public interface IClientDiagnosticArtifactProvider
    {
        /// <summary>
        /// Collects available client diagnostic artifacts.
        /// </summary>
        Task<IReadOnlyCollection<ClientDiagnosticArtifact>> CollectAsync(CancellationToken cancellationToken);
    }
}
