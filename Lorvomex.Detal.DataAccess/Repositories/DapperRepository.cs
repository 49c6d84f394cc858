/*
 * Runs stored procedures and text commands through Dapper, and builds SqlParameter lists from
 * object properties. Every call uses the connection and current transaction held by the connection
 * container, along with the repository's Timeout. Caller SqlParameters are converted to Dapper
 * DynamicParameters on each call. The non-generic ExecuteProcedure overloads copy output values
 * back into the caller's parameters afterwards. BeginScope opens a unit of work on the same
 * container, so commands issued after it pick up that transaction through SqlTransaction, and
 * disposing the repository disposes the container.
 */
using Dapper;
using Microsoft.FeatureManagement;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Exceptions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Utility;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;
using System.Xml.Linq;

namespace Lorvomex.Detal.DataAccess.Repositories
{
    public class DapperRepository : IDisposable, IDapperRepository
    {
        /// <summary>
        /// Set once by Dispose(bool) so that later Dispose calls, including the finalizer's, return
        /// at once.
        /// </summary>
        private bool _disposed;

        internal IConnectionContainer ConnectionContainer { get; }
        internal ITableDefinitionContainer TableDefinitionContainer { get; }
        /// <summary>
        /// Read from the container on every access rather than cached, so a scope begun after
        /// construction is seen by the next command.
        /// </summary>
        protected SqlConnection SqlConnection => ConnectionContainer.SqlConnection;
        /// <summary>
        /// Null when no scope is open, in which case Dapper runs each command without a
        /// transaction.
        /// </summary>
        protected SqlTransaction? SqlTransaction => ConnectionContainer.SqlTransaction;
        /// <summary>
        /// Command timeout in seconds passed to every Dapper call here, 30 unless changed through
        /// SetTimeout or the internal setter.
        /// </summary>
        public int Timeout { get; internal set; } = 30;
        public IDbConnection DbConnection => SqlConnection;

        private readonly IFeatureManager featureManager;

        public DapperRepository(IConnectionContainer connectionContainer, ITableDefinitionContainer tableDefinitionContainer, IFeatureManager featureManager)
        {
            ConnectionContainer = connectionContainer;
            TableDefinitionContainer = tableDefinitionContainer;
            this.featureManager = featureManager;
        }

        /// <summary>
        /// Maps the first row of the procedure's result to T and returns null when the procedure
        /// yields no rows.
        /// </summary>
        public T? Retrieve<T>(String procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class
        {
            return SqlConnection.QueryFirstOrDefault<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure);
        }

        public async Task<T?> RetrieveAsync<T>(String procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class
        {
            return await SqlConnection.QueryFirstOrDefaultAsync<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure);
        }

        public List<T> RetrieveList<T>(String procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class
        {
            // The buffered flag (true) makes Dapper read every row before returning, and ToList
            // then gives the caller its own list.
            return SqlConnection.Query<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, true, Timeout, CommandType.StoredProcedure).ToList();
        }

        public async Task<List<T>> RetrieveListAsync<T>(String procedureName, IEnumerable<SqlParameter>? sqlParameters = null) where T : class
        {
            return (await SqlConnection.QueryAsync<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure)).ToList();
        }

        /// <summary>
        /// Use this overload when the procedure has output parameters: their values are written
        /// back into the same SqlParameter objects the caller passed in, so the caller reads them
        /// from its own list afterwards.
        /// </summary>
        public void ExecuteProcedure(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            DynamicParameters dapperParameters = ConvertToDynamicParameters.FromSqlParameters(sqlParameters);

            SqlConnection.Execute(procedureName, dapperParameters, SqlTransaction, Timeout, CommandType.StoredProcedure);

            // Must follow Execute, because the Dapper parameter bag holds output values only once
            // the command has completed.
            mapOutputParametersValues(dapperParameters, sqlParameters);
        }

        public async Task ExecuteProcedureAsync(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            DynamicParameters dapperParameters = ConvertToDynamicParameters.FromSqlParameters(sqlParameters);

            await SqlConnection.ExecuteAsync(procedureName, dapperParameters, SqlTransaction, Timeout, CommandType.StoredProcedure);

            mapOutputParametersValues(dapperParameters, sqlParameters);
        }

        /// <summary>
        /// T has no class constraint here. For a value type such as int, a procedure that returns
        /// no rows gives default(T), i.e. 0, rather than null.
        /// </summary>
        public T? ExecuteProcedure<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            return SqlConnection.QueryFirstOrDefault<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure);
        }

        public async Task<T?> ExecuteProcedureAsync<T>(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            return await SqlConnection.QueryFirstOrDefaultAsync<T>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure);
        }

        public void ExecuteCommand(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            // Runs the text as ad hoc SQL (CommandType.Text), with parameters still bound by name
            // instead of being spliced into the string.
            SqlConnection.Execute(commandContent, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.Text);
        }

        public async Task ExecuteCommandAsync(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            await SqlConnection.ExecuteAsync(commandContent, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.Text);
        }

        public async Task<int> ExecuteCommandIntAsync(string commandContent, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            // Returns the first column of the first row as an int, or 0 when the command returns
            // no rows, so 0 cannot be told apart from an empty result.
            return await SqlConnection.QueryFirstOrDefaultAsync<int>(commandContent, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.Text);
        }

        public XDocument ExecuteProcedureXDocument(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            // Each row's first column is read as a string, and the rows are joined in order, so
            // XML returned in several string rows is rebuilt before parsing.
            string xmlContent = string.Concat(SqlConnection.Query<string>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, true, Timeout, CommandType.StoredProcedure));
            // Throws if the joined text is not well-formed XML, which includes the case where no
            // rows come back.
            return XDocument.Parse(xmlContent);
        }

        public async Task<XDocument> ExecuteProcedureXDocumentAsync(string procedureName, IEnumerable<SqlParameter>? sqlParameters = null)
        {
            string xmlContent = string.Concat(await SqlConnection.QueryAsync<string>(procedureName, ConvertToDynamicParameters.FromSqlParameters(sqlParameters), SqlTransaction, Timeout, CommandType.StoredProcedure));
            return XDocument.Parse(xmlContent);
        }

        /// <summary>
        /// Produces one parameter for each public instance property of the static type T. An object
        /// passed as a base type therefore contributes only the base type's properties.
        /// </summary>
        public virtual List<SqlParameter> BuildParameters<T>(T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            List<SqlParameter> SqlParameters = new List<SqlParameter>();

            // A property's value is read with GetValue, so a getter that throws stops the whole
            // build.
            PropertyInfo[] objPropertyInfoArray = typeof(T).GetProperties();
            if (objPropertyInfoArray == null)
            {
                return SqlParameters;
            }

            // TryGet tolerates a type with no registered definition. tableDefinition is then null
            // and every property falls through to the name-and-inferred-type branch below.
            TableDefinitionContainer.TryGet<T>(out ITableDefinition? tableDefinition);

            foreach (PropertyInfo propertyInfo in objPropertyInfoArray)
            {
                SqlParameter sqlParameter = new SqlParameter();

                // The lookup is by property name. A match supplies the database column name and
                // SqlDbType, so the parameter name can differ from the property name.
                DescriptionDefinition? descriptionDefinition = tableDefinition?[propertyInfo.Name];
                if (descriptionDefinition != null)
                {
                    sqlParameter.ParameterName = descriptionDefinition.ColumnName;
                    sqlParameter.SqlDbType = descriptionDefinition.DbType;
                    sqlParameter.Value = propertyInfo.GetValue(obj);
                }
                else
                {
                    sqlParameter.ParameterName = propertyInfo.Name;
                    // Infers the type from the CLR property type and throws
                    // SqlDbTypeNotRecognizableException for any type the converter cannot map.
                    sqlParameter.SqlDbType = recognizeSqlDbType(propertyInfo);
                    sqlParameter.Value = propertyInfo.GetValue(obj);
                }

                SqlParameters.Add(sqlParameter);
            }

            return SqlParameters;
        }

        /// <summary>
        /// Unlike BuildParameters, properties without a definition entry are left out rather than
        /// inferred, so no type-recognition exception can arise here.
        /// </summary>
        public virtual List<SqlParameter> BuildParametersOnlyDefined<T>(T obj) where T : class
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            List<SqlParameter> SqlParameters = new List<SqlParameter>();

            PropertyInfo[] objPropertyInfoArray = typeof(T).GetProperties();
            if (objPropertyInfoArray == null)
            {
                return SqlParameters;
            }

            ITableDefinition tableDefinition = TableDefinitionContainer.Get<T>();

            foreach (PropertyInfo propertyInfo in objPropertyInfoArray)
            {
                SqlParameter sqlParameter = new SqlParameter();

                DescriptionDefinition descriptionDefinition = tableDefinition[propertyInfo.Name];
                if (descriptionDefinition != null)
                {
                    if (descriptionDefinition.IsAutoGenerated == false)
                    {
                        sqlParameter.ParameterName = descriptionDefinition.ColumnName;
                        sqlParameter.SqlDbType = descriptionDefinition.DbType;
                        sqlParameter.Value = propertyInfo.GetValue(obj);

                        SqlParameters.Add(sqlParameter);
                    }
                }
            }

            return SqlParameters;
        }

        /// <summary>
        /// The ReadCommitted feature flag overrides the caller's isolation level. For example,
        /// BeginScope(IsolationLevel.Serializable) with the flag on opens a ReadCommitted scope,
        /// and the transaction name is passed through either way.
        /// </summary>
        public async Task<IUnitOfWork> BeginScope(IsolationLevel iso = IsolationLevel.Serializable, String? transactionName = null)
        {
            // The flag is looked up by the enum member's name, so the configured feature name must
            // match it exactly.
            bool readCommittedSnapshot = await featureManager.IsEnabledAsync(Features.ReadCommitted.ToString());

            if (readCommittedSnapshot)
            {
                return ConnectionContainer.BeginScope(IsolationLevel.ReadCommitted, transactionName);
            }

            return ConnectionContainer.BeginScope(iso, transactionName);
        }

        protected void SetTimeout(int timeout)
        {
            // Zero passes this check, and only negative values are rejected.
            if (timeout < 0)
            {
                throw new ArgumentException("Wartość nie może być mniejsza niż 0", nameof(timeout));
            }

            Timeout = timeout;
        }

        /// <summary>
        /// Used only by BuildParameters for properties with no table definition entry.
        /// </summary>
        private SqlDbType recognizeSqlDbType(PropertyInfo propertyInfo)
        {
            SqlDbType? output = ConvertToSqlDbType.FromType(propertyInfo.PropertyType);

            if (output == null)
            {
                throw new SqlDbTypeNotRecognizableException(propertyInfo);
            }

            // output is known to be non-null here, so GetValueOrDefault returns the recognised
            // type.
            return output.GetValueOrDefault();
        }

        /// <summary>
        /// Copies values from the Dapper parameter bag back into the caller's SqlParameter objects,
        /// matching them by ParameterName. Only Output and InputOutput parameters are touched, so
        /// input-only values are left as the caller set them.
        /// </summary>
        private void mapOutputParametersValues(DynamicParameters dapperParameters, IEnumerable<SqlParameter>? sqlParameters)
        {
            if (sqlParameters == null)
            {
                return;
            }

            foreach (var dbParam in sqlParameters.Where(x => x.Direction == ParameterDirection.Output || x.Direction == ParameterDirection.InputOutput))
            {
                // The declared SqlDbType selects the CLR type for Dapper's typed Get. For example,
                // an Int output parameter named @Count is read as Get<int>("@Count") and stored
                // boxed in Value.
                switch (dbParam.SqlDbType)
                {
                    // SQL decimal = C# decimal
                    case SqlDbType.Decimal:
                        dbParam.Value = dapperParameters.Get<decimal>(dbParam.ParameterName);
                        break;
                    // SQL float = C# double
                    case SqlDbType.Float:
                        dbParam.Value = dapperParameters.Get<double>(dbParam.ParameterName);
                        break;
                    // SQL varchar = C# string
                    case SqlDbType.VarChar:
                        dbParam.Value = dapperParameters.Get<string>(dbParam.ParameterName);
                        break;
                    // SQL nvarchar = C# string
                    case SqlDbType.NVarChar:
                        dbParam.Value = dapperParameters.Get<string>(dbParam.ParameterName);
                        break;
                    // SQL ntext = C# string
                    case SqlDbType.NText:
                        dbParam.Value = dapperParameters.Get<string>(dbParam.ParameterName);
                        break;
                    // SQL bit = C# bool
                    case SqlDbType.Bit:
                        dbParam.Value = dapperParameters.Get<bool>(dbParam.ParameterName);
                        break;
                    // SQL int = C# int
                    case SqlDbType.Int:
                        dbParam.Value = dapperParameters.Get<int>(dbParam.ParameterName);
                        break;
                    // SQL tinyint = C# byte
                    case SqlDbType.TinyInt:
                        dbParam.Value = dapperParameters.Get<byte>(dbParam.ParameterName);
                        break;
                    // SQL smallint = C# short
                    case SqlDbType.SmallInt:
                        dbParam.Value = dapperParameters.Get<short>(dbParam.ParameterName);
                        break;
                    // SQL bigint = C# long
                    case SqlDbType.BigInt:
                        dbParam.Value = dapperParameters.Get<long>(dbParam.ParameterName);
                        break;
                    // SQL date = C# DateTime
                    case SqlDbType.Date:
                        dbParam.Value = dapperParameters.Get<DateTime>(dbParam.ParameterName);
                        break;
                    // SQL datetime = C# DateTime
                    case SqlDbType.DateTime:
                        dbParam.Value = dapperParameters.Get<DateTime>(dbParam.ParameterName);
                        break;
                    // SQL datetime2 = C# DateTime
                    case SqlDbType.DateTime2:
                        dbParam.Value = dapperParameters.Get<DateTime>(dbParam.ParameterName);
                        break;
                    // SQL uniqueidentifier = C# Guid
                    case SqlDbType.UniqueIdentifier:
                        dbParam.Value = dapperParameters.Get<Guid>(dbParam.ParameterName);
                        break;
                    // SQL varbinary = C# Byte[]
                    case SqlDbType.VarBinary:
                        dbParam.Value = dapperParameters.Get<byte[]>(dbParam.ParameterName);
                        break;
                    // SQL xml = C# string
                    case SqlDbType.Xml:
                        dbParam.Value = dapperParameters.Get<string>(dbParam.ParameterName);
                        break;
                    // Any other SqlDbType, such as Money or Char, throws. By then the procedure
                    // has already run, and earlier output parameters in the loop have already been
                    // updated.
                    default:
                        throw new NotImplementedException();
                }
            }
        }

        #region Implementacja IDisposable
        /// <summary>
        /// The finalizer passes false, so it only marks the object disposed and leaves the
        /// container, a managed object, untouched.
        /// </summary>
        ~DapperRepository()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            // SuppressFinalize stops the finalizer from running again once the container has been
            // released here.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Makes repeated Dispose calls no-ops, so the container is disposed at most once by
            // this repository.
            if (_disposed)
            {
                return;
            }

            if (disposing)
            {
                // Disposes the container given to the constructor, so any other code holding the
                // same container instance will find it disposed as well.
                ConnectionContainer?.Dispose();
            }

            _disposed = true;
        }
        #endregion
    }
}
