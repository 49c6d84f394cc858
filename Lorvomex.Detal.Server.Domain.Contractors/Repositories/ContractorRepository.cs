/*
 * Calls contractor stored procedures through an injected DapperRepository and exchanges contractor
 * data as XML. AddContractorAsync sends a serialized metadata Contractor. CreateContractorAsync
 * sends an existing XDocument, passes the created document straight into UpdateContractorAsync,
 * and returns the new id. The two IsExist overloads ask separate procedures whether a code or an
 * id is already present. The read, add, update and create calls all send the fixed module code
 * HMF.
 */
using Lorvomex.Detal.DataAccess.Extensions;
using Lorvomex.Detal.DataAccess.Repositories;
using Lorvomex.Detal.DataAccess.Utility;
using Lorvomex.Detal.Server.Domain.Contractors.Metadata;
using System.Xml.Linq;
using Lorvomex.Detal.Server.Shared.Utilty;
using static Lorvomex.Detal.Server.Shared.WellKnown.Program;
using WKB = Lorvomex.Detal.Server.Shared.WellKnown;
using System.Data;

namespace Lorvomex.Detal.Server.Domain.Contractors.Repositories;

public class ContractorRepository
{
    private readonly DapperRepository dapperRepository;

    public ContractorRepository(DapperRepository dapperRepository)
    {
        this.dapperRepository = dapperRepository;
    }

    /// <summary>
    /// Sends the contractor id, the module code and the user id, and requests the result from the
    /// generic executor typed as XDocument.
    /// </summary>
    public Task<XDocument> RetrieveContractorAsync(int contractorId, int userId)
    {
        return dapperRepository.ExecuteProcedureAsync<XDocument>("[Common].[ReadContractorAsXML]", new List<System.Data.SqlClient.SqlParameter>()
                                                                            .AddParameter("@contractorId", SqlDbType.Int, contractorId)
                                                                            .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF")
                                                                            .AddParameter("@userId", SqlDbType.Int, userId));
    }

    public Task<XDocument> AddContractorAsync(Lorvomex.Detal.Server.Domain.Contractors.Metadata.Contractor contractor, int userId)
    {
        // catalogId and kindId are sent as DBNull, so the procedure receives SQL NULL for both.
        // contractorData is the serialized metadata object, passed through ConvertToSqlXml for an
        // Xml-typed parameter.
        return dapperRepository.ExecuteProcedureXDocumentAsync("[Common].[NewContractorAsXML]", new List<System.Data.SqlClient.SqlParameter>()
                                                                            .AddParameter("@catalogId", SqlDbType.Int, DBNull.Value)
                                                                            .AddParameter("@kindId", SqlDbType.Int, DBNull.Value)
                                                                            .AddParameter("@contractorData", SqlDbType.Xml, ConvertToSqlXml.Convert( contractor.Serialize()) )
                                                                            .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF")
                                                                            .AddParameter("@userId", SqlDbType.Int, userId));
    }
    
    public Task<XDocument> UpdateContractorAsync(XDocument contractor, int userId, Guid userGuid)
    {
        // Unlike the create calls, contractorData goes as NVarChar text of the whole document
        // rather than as an Xml parameter. The three context parameters are built from userGuid
        // and ExpectedLorvomexVersion, which comes from the statically imported WellKnown.Program.
        return dapperRepository.ExecuteProcedureAsync<XDocument>("[Common].[UpdateContractorFromXML]", new List<System.Data.SqlClient.SqlParameter>()
                                                                        .AddParameter("@contractorData", SqlDbType.NVarChar, contractor.ToString())
                                                                        .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF")
                                                                        .AddParameterHmContext(userGuid, ExpectedLorvomexVersion)
                                                                        .AddParameterHmContextP(userGuid, ExpectedLorvomexVersion)
                                                                        .AddParameterHmContextA(userGuid, ExpectedLorvomexVersion)
                                                                        .AddParameter("@userId", SqlDbType.Int, userId));
    }
    
    public async Task<int> CreateContractorAsync(XDocument contractor, int userId, Guid userGuid)
    {
        // Step one sends the caller's document as Xml with NULL catalog and kind, exactly as
        // AddContractorAsync does, and awaits the created document.
        var created = await dapperRepository.ExecuteProcedureXDocumentAsync("[Common].[NewContractorAsXML]", new List<System.Data.SqlClient.SqlParameter>()
                                                                            .AddParameter("@catalogId", SqlDbType.Int, DBNull.Value)
                                                                            .AddParameter("@kindId", SqlDbType.Int, DBNull.Value)
                                                                            .AddParameter("@contractorData", SqlDbType.Xml, ConvertToSqlXml.Convert(contractor.ToString()))
                                                                            .AddParameter("@moduleCode", SqlDbType.NVarChar, "HMF")
                                                                            .AddParameter("@userId", SqlDbType.Int, userId));
        // The update needs the document the create returned, so the two procedures run one after
        // the other, each awaited; userGuid is used only by this second call.
        var saved = await UpdateContractorAsync(created, userId, userGuid);
        // Reads Contractor/Id from the update result, or from the created document when the update
        // returns null. The null-conditional chain yields null if an element is missing, and
        // Convert.ToInt32 of a null string returns 0; a non-numeric Id throws FormatException. If
        // both documents are null, the Element call throws. Example:
        // <Contractor><Id>42</Id></Contractor> returns 42.
        return Convert.ToInt32((saved ?? created).Element("Contractor")?.Element("Id")?.Value);
    }

    /// <summary>
    /// Reads a bool from pos.AddContractorCommand_IsExist for the given code. Unlike the contractor
    /// calls, it sends no module code or user id.
    /// </summary>
    public Task<bool> IsExist(string code)
    {
        return dapperRepository.ExecuteProcedureAsync<bool>("pos.AddContractorCommand_IsExist", new List<System.Data.SqlClient.SqlParameter>()
                                                                            .AddParameter(new System.Data.SqlClient.SqlParameter("@Code", System.Data.SqlDbType.NVarChar)
                                                                            {
                                                                                Value = code
                                                                            }));
    }

    /// <summary>
    /// Uses the same pattern, keyed by integer id, against a separate procedure.
    /// </summary>
    public Task<bool> IsExist(int id)
    {
        return dapperRepository.ExecuteProcedureAsync<bool>("pos.UpdateContractorCommand_IsExist", new List<System.Data.SqlClient.SqlParameter>()
                                                                            .AddParameter(new System.Data.SqlClient.SqlParameter("@Id", System.Data.SqlDbType.Int)
                                                                            {
                                                                                Value = id,
                                                                            }));
    }
}
