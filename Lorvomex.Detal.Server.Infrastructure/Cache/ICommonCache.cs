/*
 * Contract for cached shared reference data: settings, VAT rates, document types by character and
 * document series by type, plus a separate RefreshSettings call.
 */
using Lorvomex.Detal.Server.Shared.CacheEntities;
using Lorvomex.Detal.Server.Shared.WellKnown;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace Lorvomex.Detal.Server.Infrastructure.Cache
{
    public interface ICommonCache
    {
        Task<SettingCollection> GetSettings();
        Task RefreshSettings();
        Task<IReadOnlyList<VatRate>> GetVatRates();
        Task<IReadOnlyList<DocumentType>> GetDocumentTypes(LorvomexEnums.DocumentCharacter character);

        public Task<IReadOnlyList<DocumentSerie>> GetDocumentSeries(int documentType);
    }
}
