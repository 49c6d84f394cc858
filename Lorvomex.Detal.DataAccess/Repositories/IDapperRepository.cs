/*
 * Declares data access over one IDbConnection with a timeout. It covers opening a transaction
 * scope, building SqlParameter lists from an object, and running text commands or stored
 * procedures, synchronously or asynchronously. Procedure results come back as nothing, a value of
 * T, an XDocument, one object or null, or a list; each execute and retrieve call takes an optional
 * parameter list.
 */
using System.Data;
using System.Data.SqlClient;
using System.Xml.Linq;
using Lorvomex.Detal.DataAccess.Abstractions;

namespace Lorvomex.Detal.DataAccess.Repositories
{
    public interface IDapperRepository
    {
       IDbConnection DbConnection { get; }
       int Timeout { get; }

        /// <summary>
        /// Unlike IConnectionContainer.BeginScope, this returns a Task; the isolation level still
        /// defaults to Serializable.
        /// </summary>
        Task<IUnitOfWork> BeginScope(IsolationLevel iso = IsolationLevel.Serializable, string? transactionName = null);
        List<SqlParameter> BuildParameters<T>(T obj) where T : class;
        List<SqlParameter> BuildParametersOnlyDefined<T>(T obj) where T : class;
        void Dispose();
        void ExecuteCommand(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null);
        Task ExecuteCommandAsync(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null);
        /// <summary>
        /// Takes the same inputs as ExecuteCommandAsync but yields an int.
        /// </summary>
        Task<int> ExecuteCommandIntAsync(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null);
        void ExecuteProcedure(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        T ExecuteProcedure<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        Task ExecuteProcedureAsync(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        Task<T> ExecuteProcedureAsync<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        XDocument ExecuteProcedureXDocument(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        Task<XDocument> ExecuteProcedureXDocumentAsync(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null);
        /// <summary>
        /// Retrieve may yield null, while RetrieveList returns a List.
        /// </summary>
        T? Retrieve<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class;
        Task<T?> RetrieveAsync<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class;
        List<T> RetrieveList<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class;
        Task<List<T>> RetrieveListAsync<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class;
    }
}
