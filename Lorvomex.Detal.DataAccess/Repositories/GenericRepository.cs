/*
 * Runs stored procedures and text commands over the connection of the container it is given. Every
 * command gets the container's current transaction and the Timeout value. Query results fill a
 * DataSet table and are turned into objects by reflection in BuildAndLoad, which reads column
 * names from the type's table definition when one exists. BuildParameters and
 * BuildParametersOnlyDefined go the other way, turning properties into SqlParameters. The
 * extension class builds procedure names such as Schema.Name_Insert from the definition and routes
 * them through these methods. UseTimeout changes Timeout for one call. Disposing the repository
 * disposes the container.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using Dapper;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Providers;
using Lorvomex.Detal.DataAccess.Utility;

namespace Lorvomex.Detal.DataAccess.Repositories
{
    public class GenericRepository : IDisposable
    {
        /// <summary>
        /// Table name that Retrieve and RetrieveList read from. GetDataSet also fills under this
        /// name unless the caller passes another.
        /// </summary>
        private const string defaultTableName = "A";

        private bool _disposed;

        internal IConnectionContainer ConnectionContainer { get; }

        internal ITableDefinitionContainer TableDefinitionContainer { get; }

        protected SqlConnection SqlConnection => ConnectionContainer.SqlConnection;

        protected SqlTransaction SqlTransaction => ConnectionContainer.SqlTransaction;

        /// <summary>
        /// Command timeout in seconds, set on each command built here; 30 matches SqlCommand's own
        /// default. The internal setter leaves subclasses SetTimeout and outside callers
        /// UseTimeout.
        /// </summary>
        public int Timeout { get; internal set; } = 30;

        public GenericRepository(IConnectionContainer connectionContainer, ITableDefinitionContainer tableDefinitionContainer)
        {
            this.ConnectionContainer = connectionContainer;
            this.TableDefinitionContainer = tableDefinitionContainer;
        }

        /// <summary>
        ///     Pobiera pojedyńczy obiekt
        /// </summary>
        /// <typeparam name="T">Typ obiektu</typeparam>
        /// <param name="procedureName">Nazwa procedury pobrania obiektu</param>
        /// <param name="parameters">Parametry wywołania</param>
        /// <returns>Pobrany obiekt</returns>
        public T Retrieve<T>(string procedureName, IEnumerable<SqlParameter> parameters) where T : class
        {
            using DataSet dataSet = GetDataSet(procedureName, parameters);
            if (dataSet?.Tables[defaultTableName].Rows == null)
                return null;

            // A result with no rows gives null rather than an empty instance.
            if (dataSet.Tables[defaultTableName].Rows.Count == 0)
                return null;

            // Only the first row is mapped; any further rows are ignored.
            T obj = BuildAndLoad<T>(dataSet.Tables[defaultTableName].Rows[0]);
            return obj;
        }

        /// <summary>
        ///     Pobiera listę obiektów
        /// </summary>
        /// <typeparam name="T">Typ obiektu</typeparam>
        /// <param name="procedureName">Nazwa procedury pobrania obiektów</param>
        /// <param name="parameters">Parametry wywołania</param>
        /// <returns>Pobrane obiekty</returns>
        public List<T> RetrieveList<T>(string procedureName, IEnumerable<SqlParameter> parameters) where T : class
        {
            var list = new List<T>();

            using DataSet dataSet = GetDataSet(procedureName, parameters);
            if (dataSet?.Tables[defaultTableName].Rows == null)
                return null;

            // A result set with zero rows yields an empty list, not null.
            foreach (DataRow dataRow in dataSet.Tables[defaultTableName].Rows)
            {
                list.Add(BuildAndLoad<T>(dataRow));
            }

            return list;
        }

        /// <summary>
        ///     Pobiera DataSet znajdującą się w procedurze i ustawia ją w obiekcie DataSet róznież z podaniem nazwy wewnętrznej
        ///     tabeli
        /// </summary>
        /// <param name="procedureName">Nazwa procedury</param>
        /// <param name="parameters">Parametry przekazane w zapytaniu</param>
        /// <param name="tableName">Nazwa tabeli w obiekcie DataSet</param>
        /// <returns>Obiekt DataSet</returns>
        public DataSet GetDataSet(string procedureName, IEnumerable<SqlParameter> parameters, string tableName = defaultTableName)
        {
            DataSet dataSet = null;
            // Reading SqlConnection opens the connection on first use. Fill leaves an already open
            // connection open, so the container keeps it for later commands.
            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(procedureName, SqlConnection))
            {
                sqlDataAdapter.SelectCommand.CommandType = CommandType.StoredProcedure;
                // SqlClient refuses to run a command without the transaction while its connection
                // has a pending local transaction, so the current one, or null, is always
                // attached.
                sqlDataAdapter.SelectCommand.Transaction = SqlTransaction;
                sqlDataAdapter.SelectCommand.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    foreach (SqlParameter sqlParameter in parameters)
                    {
                        // SqlClient rejects a parameter that already belongs to another command's
                        // collection, so each call needs its own SqlParameter instances.
                        sqlDataAdapter.SelectCommand.Parameters.Add(sqlParameter);
                    }
                }

                dataSet = new DataSet();
                // The first result set goes into tableName and later ones into numbered tables;
                // with the default, a procedure returning two sets fills A and A1.
                sqlDataAdapter.Fill(dataSet, tableName);
            }

            return dataSet;
        }
        /// <summary>
        /// Runs the SQL text exactly as given, with no parameters; results land in the same table
        /// naming as GetDataSet.
        /// </summary>
        public DataSet GetDataSetCommand(string sqlCommand, string tableName = defaultTableName)
        {
            DataSet dataSet = null;
            using (SqlDataAdapter sqlDataAdapter = new SqlDataAdapter(sqlCommand, SqlConnection))
            {
                sqlDataAdapter.SelectCommand.CommandType = CommandType.Text;
                sqlDataAdapter.SelectCommand.Transaction = SqlTransaction;
                sqlDataAdapter.SelectCommand.CommandTimeout = Timeout;

                dataSet = new DataSet();
                sqlDataAdapter.Fill(dataSet, tableName);
            }

            return dataSet;
        }

        /// <summary>
        /// Returns an open reader that the caller must dispose. Disposing the command at the end of
        /// the using block does not close the reader.
        /// </summary>
        public SqlDataReader GetDataReader(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            SqlDataReader sqlDataReader = null;

            using (SqlCommand sqlCommand = new SqlCommand(procedureName, SqlConnection))
            {
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Transaction = SqlTransaction;
                sqlCommand.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    foreach (SqlParameter sqlParameter in parameters)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                }

                sqlDataReader = sqlCommand.ExecuteReader();
            }

            return sqlDataReader;
        }

        /// <summary>
        ///     Wykonuje procedurę
        /// </summary>
        /// <param name="procedureName">Nazwa procedury</param>
        /// <param name="parameters">Parametry przekazane w zapytaniu</param>
        public void ExecuteProcedure(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            using (SqlCommand sqlCommand = new SqlCommand(procedureName, SqlConnection))
            {
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Transaction = SqlTransaction;
                sqlCommand.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    foreach (SqlParameter sqlParameter in parameters)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                }

                sqlCommand.ExecuteNonQuery();
            }
        }

        public int? ExecuteProcedureInt(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            // ExecuteScalar yields the first column of the first row, DBNull.Value for SQL NULL,
            // and null when there are no rows.
            object result = ExecuteProcedureObject(procedureName, parameters);
            if (result == DBNull.Value)
                return null;

            // Convert.ToInt32 turns null into 0 and rounds fractions to even: 12.7 gives 13, 12.5
            // gives 12.
            return Convert.ToInt32(result);
        }

        public decimal? ExecuteProcedureDecimal(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            object result = ExecuteProcedureObject(procedureName, parameters);
            if (result == DBNull.Value)
                return null;

            // With no rows, Convert.ToDecimal(null) gives 0, so only SQL NULL produces a null
            // result.
            return Convert.ToDecimal(result);
        }

        public string ExecuteProcedureString(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            object result = ExecuteProcedureObject(procedureName, parameters);
            if (result == DBNull.Value)
                return null;

            // With no rows, Convert.ToString(null) gives an empty string, while SQL NULL gives
            // null.
            return Convert.ToString(result);
        }

        public object ExecuteProcedureObject(string procedureName, IEnumerable<SqlParameter> parameters)
        {
            using (SqlCommand sqlCommand = new SqlCommand(procedureName, SqlConnection))
            {
                sqlCommand.CommandType = CommandType.StoredProcedure;
                sqlCommand.Transaction = SqlTransaction;
                sqlCommand.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    foreach (SqlParameter sqlParameter in parameters)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                }

                return sqlCommand.ExecuteScalar();
            }
        }

        public void ExecuteCommand(string commandContent, IEnumerable<SqlParameter> parameters = null)
        {
            using (SqlCommand sqlCommand = new SqlCommand(commandContent, SqlConnection))
            {
                // Unlike GetDataSetCommand, this text command accepts parameters, which keeps
                // values out of the SQL text.
                sqlCommand.CommandType = CommandType.Text;
                sqlCommand.Transaction = SqlTransaction;
                sqlCommand.CommandTimeout = Timeout;

                if (parameters != null)
                {
                    foreach (SqlParameter sqlParameter in parameters)
                    {
                        sqlCommand.Parameters.Add(sqlParameter);
                    }
                }

                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        ///     Tworzy i ładuje obiekt z przekazanego obiektu DataRow
        /// </summary>
        /// <typeparam name="T">Typ tworzonego obiektu</typeparam>
        /// <param name="dataRow">Parametr źródłowy</param>
        /// <returns>Utworzony obiekt</returns>
        protected virtual T BuildAndLoad<T>(DataRow dataRow)  where T : class
        {
            // T needs a public parameterless constructor; otherwise Activator throws
            // MissingMethodException.
            T obj = Activator.CreateInstance<T>();

            var props = typeof (T).GetProperties();
            // A null row, or a row without a table, gives a freshly constructed object with no
            // values loaded.
            if (props == null || dataRow?.Table?.Columns == null)
                return obj;

            TableDefinitionContainer.TryGet<T>(out ITableDefinition tableDefinition);

            foreach (PropertyInfo pi in props)
            {
                // Properties without a setter cannot be loaded and are skipped.
                if (pi?.SetMethod == null)
                    continue;

                // If the definition maps property CustomerId to column cust_id, cust_id is read.
                // Without a definition or an entry for the property, a column named CustomerId is
                // read.
                string columnName = tableDefinition?[pi.Name]?.ColumnName ?? pi.Name;
                string columnNameAsKey = columnName;

                if (columnNameAsKey != null && dataRow.Table.Columns.Contains(columnNameAsKey) && dataRow.Table.Columns[columnNameAsKey] != null)
                {
                    using (DataColumn column = dataRow.Table.Columns[columnNameAsKey])
                    {
                        // SQL NULL leaves the property at the value the constructor gave it.
                        if (dataRow[column.ColumnName] == DBNull.Value)
                            continue;

                        // SQL float arrives as double and cannot be assigned to a decimal property
                        // through reflection, so it is converted: 2.5 becomes 2.5m.
                        if (dataRow[column.ColumnName].GetType() == typeof(double))
                        {
                            if (pi.PropertyType == typeof(decimal) || pi.PropertyType == typeof(decimal?))
                            {
                                pi.SetValue(obj, Convert.ToDecimal(dataRow[column.ColumnName]), null);
                                continue;
                            }
                        }

                        // A smallint column feeding a bool property maps 0 to false and any other
                        // value to true.
                        if (dataRow[column.ColumnName].GetType() == typeof(short))
                        {
                            if (pi.PropertyType == typeof(bool) || pi.PropertyType == typeof(bool?))
                            {
                                pi.SetValue(obj, Convert.ToBoolean(dataRow[column.ColumnName]), null);
                                continue;
                            }
                        }

                        // Any other value is assigned as read. A type that does not fit, such as
                        // an nvarchar value for an int property, makes SetValue throw
                        // ArgumentException.
                        pi.SetValue(obj, dataRow[column.ColumnName], null);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        ///     Tworzy listę parametrów wywołania procedury na podstawie właściwości obiektu
        /// </summary>
        /// <typeparam name="T">Typ parametru</typeparam>
        /// <param name="obj">Parametr</param>
        /// <returns>Lista parametrów</returns>
        public virtual List<SqlParameter> BuildParameters<T>(T obj) where T : class
        {
            if (obj is null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            // Every public property becomes a parameter, getter-only ones included. A property
            // with a definition entry takes its column name and SqlDbType from it; others use the
            // property name and an inferred type.
            List<SqlParameter> parameters = new List<SqlParameter>();
            var props = typeof (T).GetProperties();
            if (props == null)
                return parameters;

            TableDefinitionContainer.TryGet<T>(out ITableDefinition tableDefinition);
            foreach (PropertyInfo pi in props)
            {
                SqlParameter parameter = new SqlParameter();

                DescriptionDefinition definition = tableDefinition?[pi.Name];
                if (definition != null)
                {
                    parameter.ParameterName = definition.ColumnName;
                    parameter.SqlDbType = definition.DbType;
                    // A null property value stays null rather than DBNull.Value, and SqlClient
                    // treats a parameter with a null Value as not supplied.
                    parameter.Value = pi.GetValue(obj);
                }
                else
                {
                    parameter.ParameterName = pi.Name;
                    // A property type that ConvertToSqlDbType cannot map throws here and stops
                    // building the whole list.
                    parameter.SqlDbType = recognizeSqlDbType(pi);
                    parameter.Value = pi.GetValue(obj);
                }

                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        ///     Tworzy listę parametrów wywołania procedury na podstawie właściwości obiektu, ale tylko
        ///     ztych zdefiniowanych w obiekcie TableDefinition
        /// </summary>
        /// <typeparam name="T">Typ parametru</typeparam>
        /// <param name="obj">Parametr</param>
        /// <returns>Lista parametrów</returns>
        public virtual List<SqlParameter> BuildParametersOnlyDefined<T>(T obj) where T : class
        {
            if (obj is null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            List<SqlParameter> parameters = new List<SqlParameter>();
            var props = typeof(T).GetProperties();
            if (props == null)
                return parameters;

            // Get<T>, unlike TryGet, is used because this method needs a definition to decide
            // which properties count.
            ITableDefinition tableDefinition = TableDefinitionContainer.Get<T>();
            foreach (PropertyInfo pi in props)
            {
                SqlParameter parameter = new SqlParameter();

                DescriptionDefinition definition = tableDefinition[pi.Name];

                // Properties absent from the definition, and columns the database generates, such
                // as identity keys, are left out of the parameter list.
                if (definition == null || definition.IsAutoGenerated)
                    continue;

                parameter.ParameterName = definition.ColumnName;
                parameter.SqlDbType = definition.DbType;
                parameter.Value = pi.GetValue(obj);

                parameters.Add(parameter);
            }

            return parameters;
        }

        /// <summary>
        /// Zero is allowed, and SqlClient treats a timeout of 0 as no limit. Negative values are
        /// rejected before they reach a command.
        /// </summary>
        protected void SetTimeout(int timeout)
        {
            if (timeout < 0)
                throw new ArgumentException($"Wartość nie może być mniejsza niż 0", nameof(timeout));

            Timeout = timeout;
        }

        private SqlDbType recognizeSqlDbType(PropertyInfo propertyInfo)
        {
            // Null means the CLR type has no known SqlDbType mapping.
            SqlDbType? sqlDbType = ConvertToSqlDbType.FromType(propertyInfo.PropertyType);
            if (sqlDbType is null)
                throw new Exceptions.SqlDbTypeNotRecognizableException(propertyInfo);

            return sqlDbType.Value;
        }

        ~GenericRepository()
        {
            // Passes false, so the finalizer only marks the instance disposed and leaves the
            // container alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            if (this._disposed)
                return;

            if (disposing)
            {
                // The repository owns the container it was given. If another repository shares
                // that container, its connection and open scope go with it.
                this.ConnectionContainer?.Dispose();
            }

            _disposed = true;
        }
    }

    public static class GenericRepositoryExt
    {
        /// <summary>
        /// Timeout 30 and UseTimeout(120, r =&gt; r.RetrieveList&lt;X&gt;()) runs the query with
        /// 120. The finally block puts back 30 even when func throws.
        /// </summary>
        public static T UseTimeout<T>(this GenericRepository genericRepository, int timeout, Func<GenericRepository, T> func)
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            if (timeout < 0)
                throw new ArgumentException($"Wartość nie może być mniejsza niż 0", nameof(timeout));

            // The previous value is saved so that nested UseTimeout calls each restore what they
            // found.
            int originalTimeout = genericRepository.Timeout;

            try
            {
                genericRepository.Timeout = timeout;
                return func.Invoke(genericRepository);
            }
            finally
            {
                genericRepository.Timeout = originalTimeout;
            }
        }

        /// <summary>
        /// Same as the function overload, for work that returns nothing.
        /// </summary>
        public static void UseTimeout(this GenericRepository genericRepository, int timeout, Action<GenericRepository> action)
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            if (timeout < 0)
                throw new ArgumentException($"Wartość nie może być mniejsza niż 0", nameof(timeout));

            int originalTimeout = genericRepository.Timeout;

            try
            {
                genericRepository.Timeout = timeout;
                action.Invoke(genericRepository);
            }
            finally
            {
                genericRepository.Timeout = originalTimeout;
            }
        }

        /// <summary>
        ///     Pobiera pojedyńczy obiekt
        /// </summary>
        /// <typeparam name="T">Typ obiektu</typeparam>
        /// <param name="id">Identyfikator obiektu</param>
        /// <returns>Pobrany obiekt</returns>
        public static T Retrieve<T>(this GenericRepository genericRepository, int id)  where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            // If several descriptions are flagged as identifier, only the first in Descriptions
            // order is used.
            DescriptionDefinition definition = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);

            if (definition is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = new List<SqlParameter>();
            // The parameter is named after the identifier column, or empty when ColumnName is
            // null, and typed from the definition.
            parameters.Add(new SqlParameter(definition.ColumnName ?? "", definition.DbType) { Value = id });
            // Schema dbo and Name Order give dbo.Order_Retrieve; the parts are joined without
            // brackets.
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Retrieve";

            return genericRepository.Retrieve<T>(procedureName, parameters);
        }

        /// <summary>
        /// Identical to the int overload except that the identifier is a Guid.
        /// </summary>
        public static T Retrieve<T>(this GenericRepository genericRepository, Guid id) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition definition = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);

            if (definition is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter(definition.ColumnName ?? "", definition.DbType) { Value = id });
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Retrieve";

            return genericRepository.Retrieve<T>(procedureName, parameters);
        }

        /// <summary>
        ///     Pobiera wszystkie obiekty
        /// </summary>
        /// <typeparam name="T">Typ obiektu</typeparam>
        /// <returns>Pobrane obiekty</returns>
        public static List<T> RetrieveList<T>(this GenericRepository genericRepository) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();
            // The _RetrieveAll procedure is called with no parameters. The result follows
            // RetrieveList: an empty list for no rows.
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_RetrieveAll";

            return genericRepository.RetrieveList<T>(procedureName, null);
        }

        /// <summary>
        ///     Wstawia do bazy danych, pomija dodawanie kolumny zwracającej wartość Identity
        /// </summary>
        /// <typeparam name="T">Typ parametru</typeparam>
        /// <param name="obj">Parametr</param>
        /// <returns>Id zwrócone przez insert</returns>
        public static int Insert<T>(this GenericRepository genericRepository, T obj) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition identifierColumn = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = genericRepository.BuildParametersOnlyDefined(obj);
            // The identifier parameter is dropped by exact, case-sensitive name match, so the
            // insert procedure never receives a key value.
            parameters.RemoveAll(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Insert";

            // The procedure is expected to select the new key as a scalar; SQL NULL or a result
            // with no rows both give 0.
            return genericRepository.ExecuteProcedureInt(procedureName, parameters).GetValueOrDefault();
        }

        /// <summary>
        ///     Aktualizuje obiekt w bazie danych
        /// </summary>
        /// <typeparam name="T">Typ parametru</typeparam>
        /// <param name="obj">Parametr</param>
        public static void Update<T>(this GenericRepository genericRepository, T obj) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition identifierColumn = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = genericRepository.BuildParametersOnlyDefined(obj);
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Update";

            genericRepository.ExecuteProcedure(procedureName, parameters);
        }

        /// <summary>
        ///     Insert or update object
        /// </summary>
        /// <returns>Identifier of inserted object</returns>
        public static int InsertOrUpdate<T>(this GenericRepository genericRepository, T obj) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition identifierColumn = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = genericRepository.BuildParametersOnlyDefined(obj);
            SqlParameter identifierParameter = parameters.FirstOrDefault(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));

            // Only null or DBNull counts as new. An int key of 0 is a value, so an object with Id
            // 0 goes to _Update.
            if (identifierParameter.Value is null || identifierParameter.Value == DBNull.Value)
            {
                parameters.Remove(identifierParameter);
                string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Insert";

                return genericRepository.ExecuteProcedureInt(procedureName, parameters).GetValueOrDefault();
            }
            else
            {
                // Columns flagged IsOnlyOnInsert are removed so that an update leaves their stored
                // values unchanged.
                tableDefinition.Descriptions
                    .Where(x => x.IsOnlyOnInsert)
                    .ToList()
                    .ForEach(x => parameters.RemoveAll(y => x.ColumnName.Equals(y.ParameterName, StringComparison.InvariantCulture)));

                string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Update";
                genericRepository.ExecuteProcedure(procedureName, parameters);

                // The unboxing cast needs the key to be a boxed int; a Guid or long key throws
                // InvalidCastException here.
                return (int)identifierParameter.Value;
            }
        }

        /// <summary>
        ///     Deletes object from database
        /// </summary>
        /// <typeparam name="T">Type of object</typeparam>
        /// <param name="id">Identifier of deleted object</param>
        public static void Delete<T>(this GenericRepository genericRepository, int id)  where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition definition = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);

            if (definition is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = new List<SqlParameter>();
            // Built the same way as in Retrieve, and sent to the _Delete procedure of the same
            // schema and name.
            parameters.Add(new SqlParameter(definition.ColumnName ?? "", definition.DbType) { Value = id });
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Delete";

            genericRepository.ExecuteProcedure(procedureName, parameters);
        }

        /// <summary>
        /// Identical to the int overload except that the identifier is a Guid.
        /// </summary>
        public static void Delete<T>(this GenericRepository genericRepository, Guid id) where T : class
        {
            if (genericRepository is null)
                throw new ArgumentNullException(nameof(genericRepository));

            ITableDefinition tableDefinition = genericRepository.TableDefinitionContainer.Get<T>();

            DescriptionDefinition definition = tableDefinition.Descriptions.FirstOrDefault(x => x.IsIdentifier);

            if (definition is null)
                throw new Exceptions.IdentifierColumnNotFoundException(typeof(T));

            List<SqlParameter> parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter(definition.ColumnName ?? "", definition.DbType) { Value = id });
            string procedureName = $"{tableDefinition.Schema}.{tableDefinition.Name}_Delete";

            genericRepository.ExecuteProcedure(procedureName, parameters);
        }
    }
}
