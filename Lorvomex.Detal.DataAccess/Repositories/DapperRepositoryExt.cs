using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Exceptions;
using System.Data.SqlClient;

namespace Lorvomex.Detal.DataAccess.Repositories
{
    /// <summary>
    /// Extension methods that map an entity type to stored procedures named Schema + "." + Name + a
    /// suffix (_Retrieve, _RetrieveAll, _Insert, _Update, _Delete), with both taken from the table
    /// definition. Each method checks the receiver for null itself, because an extension method can
    /// be called on a null reference without failing at the call site.
    /// </summary>
    public static class DapperRepositoryExt
    {
        /// <summary>
        /// Method perform action on dapperRepository with custom timeout.
        /// </summary>
        /// <typeparam name="T">IN: type of func result</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="timeout">IN: timeout value</param>
        /// <param name="func">IN: self defined action on dapperRepository</param>
        /// <returns>OUT: Func result</returns>
        /// <exception cref="ArgumentNullException">IN: dapperRepository</exception>
        /// <exception cref="ArgumentException">IN: timeout</exception>
        public static T UseTimeout<T>(this DapperRepository dapperRepository, int timeout, Func<DapperRepository, T> func)
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // Zero is accepted; only negative values are rejected.
            if (timeout < 0)
            {
                throw new ArgumentException("Wartość nie może być mniejsza niż 0", nameof(timeout));
            }
            // The previous timeout is kept so the new value lasts only for the call to func.
            var tmp = dapperRepository.Timeout;
            try
            {
                // The timeout is set inside try so the finally block restores the old value even
                // when func throws. The repository instance is changed in place, so any other use
                // of the same instance during func sees the new timeout too.
                dapperRepository.Timeout = timeout;
                return func(dapperRepository);
            }
            finally
            {
                // This runs on return and on exception. For example, with an old timeout of 30 and
                // timeout 300, func runs with 300 and the repository is back at 30 afterwards.
                dapperRepository.Timeout = tmp;
            }
        }

        /// <summary>
        /// Method perform action on dapperRepository with custom timeout.
        /// </summary>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="timeout">IN: timeout value</param>
        /// <param name="action">IN: self defined action on dapperRepository</param>
        /// <returns>OUT: void</returns>
        /// <exception cref="ArgumentNullException">IN: dapperRepository</exception>
        /// <exception cref="ArgumentException">IN: timeout</exception>
        public static void UseTimeout(this DapperRepository dapperRepository, int timeout, Action<DapperRepository> action)
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // Zero is accepted; only negative values are rejected.
            if (timeout < 0)
            {
                throw new ArgumentException("Wartość nie może być mniejsza niż 0", nameof(timeout));
            }
            // The previous timeout is kept so the new value lasts only for the call to action.
            var tmp = dapperRepository.Timeout;
            try
            {
                // The timeout is set inside try so the finally block restores the old value even
                // when action throws.
                dapperRepository.Timeout = timeout;
                action(dapperRepository);
            }
            finally
            {
                // This restores the saved timeout on both normal completion and exception.
                dapperRepository.Timeout = tmp;
            }
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _Retrieve
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: value of identifier</param>
        /// <returns>OUT: entity class</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static T? Retrieve<T>(this DapperRepository dapperRepository, int id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // The definition registered for T supplies the schema, the table name and the column
            // descriptions.
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used, so a type with several
            // identifier columns still gets a single key parameter.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // The parameter is named after the identifier column, or is empty when ColumnName is
            // null. It is typed with the column's DbType and carries the int id.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Retrieve".
            string procedure = definition.Schema + "." + definition.Name + "_Retrieve";
            return dapperRepository.Retrieve<T>(procedure, parameters);
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _Retrieve
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: value of identifier</param>
        /// <returns>OUT: entity class</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task<T?> RetrieveAsync<T>(this DapperRepository dapperRepository, int id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // The definition registered for T supplies the schema, the table name and the column
            // descriptions.
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // The parameter is named after the identifier column, or is empty when ColumnName is
            // null, and carries the int id.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Retrieve".
            string procedure = definition.Schema + "." + definition.Name + "_Retrieve";
            return await dapperRepository.RetrieveAsync<T>(procedure, parameters);
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _Retrieve
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: value of identifier</param>
        /// <returns>OUT: entity class</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static T? Retrieve<T>(this DapperRepository dapperRepository, Guid id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // The definition registered for T supplies the schema, the table name and the column
            // descriptions.
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Value holds a Guid here, so the identifier column's DbType must accept a Guid.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Retrieve".
            string procedure = definition.Schema + "." + definition.Name + "_Retrieve";
            return dapperRepository.Retrieve<T>(procedure, parameters);
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _Retrieve
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: value of identifier</param>
        /// <returns>OUT: entity class</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task<T?> RetrieveAsync<T>(this DapperRepository dapperRepository, Guid id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Value holds a Guid here, so the identifier column's DbType must accept a Guid.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            string procedure = definition.Schema + "." + definition.Name + "_Retrieve";
            return await dapperRepository.RetrieveAsync<T>(procedure, parameters);
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _RetrieveAll
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <returns>OUT: entity class</returns>
        public static List<T> RetrieveList<T>(this DapperRepository dapperRepository) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_RetrieveAll". No
            // parameters are passed to it.
            string procedure = definition.Schema + "." + definition.Name + "_RetrieveAll";
            return dapperRepository.RetrieveList<T>(procedure, null);
        }

        /// <summary>
        /// Method retrieve records using procedure named tableSchema . tableName _RetrieveAll
        /// </summary>
        /// <typeparam name="T">IN: type of entity class</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <returns>OUT: entity class</returns>
        public static async Task<List<T>> RetrieveListAsync<T>(this DapperRepository dapperRepository) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // No parameters are passed to the _RetrieveAll procedure.
            string procedure = definition.Schema + "." + definition.Name + "_RetrieveAll";
            return await dapperRepository.RetrieveListAsync<T>(procedure, null);
        }

        /// <summary>
        /// Method execute procedure named parameter procedureName
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="procedureName">IN: procedure name</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: Void</returns>
        public static void ExecuteProcedure<T>(this DapperRepository dapperRepository, string procedureName, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // Parameters come from obj through BuildParameters. procedureName is used as given,
            // with no schema or suffix added.
            var parameters = dapperRepository.BuildParameters(obj);
            dapperRepository.ExecuteProcedure(procedureName, parameters);
        }

        /// <summary>
        /// Method execute procedure named parameter procedureName
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="procedureName">IN: procedure name</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: Void</returns>
        public static async Task ExecuteProcedureAsync<T>(this DapperRepository dapperRepository, string procedureName, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // procedureName is used as given, with no schema or suffix added.
            var parameters = dapperRepository.BuildParameters(obj);
            await dapperRepository.ExecuteProcedureAsync(procedureName, parameters);
        }

        /// <summary>
        /// Method execute procedure named parameter procedureName
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// Method return value on requested type after execution of procedure
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <typeparam name="K">IN: returned type</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="procedureName">IN: procedure name</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: returns K</returns>
        public static K? ExecuteProcedure<T, K>(this DapperRepository dapperRepository, string procedureName, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // Parameters come from obj through BuildParameters. K is the type of the value the
            // procedure returns.
            var parameters = dapperRepository.BuildParameters(obj);
            return dapperRepository.ExecuteProcedure<K>(procedureName, parameters);
        }

        /// <summary>
        /// Method execute procedure named parameter procedureName
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// Method return value on requested type after execution of procedure
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <typeparam name="K">IN: returned type</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="procedureName">IN: procedure name</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: returns K</returns>
        public static async Task<K?> ExecuteProcedureAsync<T, K>(this DapperRepository dapperRepository, string procedureName, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            // K is the type of the value the procedure returns.
            var parameters = dapperRepository.BuildParameters(obj);
            return await dapperRepository.ExecuteProcedureAsync<K>(procedureName, parameters);
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Insert
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// Object from class decorated as identifier is removed from parameters
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: identyfikator wstawionej procedury</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static int Insert<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // ToList makes a separate list, so the identifier can be removed from it.
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj).ToList();
            // The identifier is dropped so _Insert never receives it. The match between column
            // name and parameter name is case-sensitive.
            parameters.RemoveAll(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));
            string procedure = definition.Schema + "." + definition.Name + "_Insert";
            // The procedure's result is taken as the new identifier; a null result gives 0.
            return dapperRepository.ExecuteProcedure<int?>(procedure, parameters).GetValueOrDefault();
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Insert
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// Object from class decorated as identifier is removed from parameters
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: identyfikator wstawionej procedury</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task<int> InsertAsync<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj).ToList();
            // The identifier is dropped so _Insert never receives it. The match is case-sensitive.
            parameters.RemoveAll(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));
            string procedure = definition.Schema + "." + definition.Name + "_Insert";
            // A null result from the procedure gives 0.
            return (await dapperRepository.ExecuteProcedureAsync<int?>(procedure, parameters)).GetValueOrDefault();
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Update
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static void Update<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            // An entity type without an identifier column is rejected before any procedure is
            // called.
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Unlike Insert, every defined parameter is passed, the identifier included, to
            // _Update.
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj);
            string procedure = definition.Schema + "." + definition.Name + "_Update";
            dapperRepository.ExecuteProcedure(procedure, parameters);
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Update
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task UpdateAsync<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            // An entity type without an identifier column is rejected before any procedure is
            // called.
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Every defined parameter is passed, the identifier included, to _Update.
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj);
            string procedure = definition.Schema + "." + definition.Name + "_Update";
            await dapperRepository.ExecuteProcedureAsync(procedure, parameters);
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Insert when identifier is empty,
        /// otherwise procedure named entity schema . entity class _Update
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: identyfikator wstawionej procedury (z insert lub update)</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static int InsertOrUpdate<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // ToList makes a separate list, so parameters can be removed from it below.
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj).ToList();
            // The identifier parameter is found by a case-sensitive match of its name against the
            // identifier column name.
            var identifierParameter = parameters.FirstOrDefault(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));
            // A null or DBNull identifier marks a new row. Its parameter is removed and _Insert is
            // called, and the call returns the new identifier, or 0 when the result is null.
            if (identifierParameter.Value == null || identifierParameter.Value == DBNull.Value)
            {
                parameters.Remove(identifierParameter);
                string procedureInsert = definition.Schema + "." + definition.Name + "_Insert";
                return dapperRepository.ExecuteProcedure<int?>(procedureInsert, parameters).GetValueOrDefault();
            }
            // Columns flagged IsOnlyOnInsert are removed before the update, so _Update never
            // receives them. For example, with flagged columns A and B, both parameters are
            // dropped, and the identifier stays.
            definition.Descriptions.Where(x => x.IsOnlyOnInsert).ToList().ForEach(x =>
            {
                parameters.RemoveAll(y => x.ColumnName.Equals(y.ParameterName, StringComparison.InvariantCulture));
            });
            string procedure = definition.Schema + "." + definition.Name + "_Update";
            dapperRepository.ExecuteProcedure(procedure, parameters);
            // The call returns the identifier that was passed in, not a value from _Update. The
            // cast unboxes, so Value must hold an int.
            return (int)identifierParameter.Value;
        }

        /// <summary>
        /// Method execute procedure named entity schema . entity class _Insert when identifier is empty,
        /// otherwise procedure named entity schema . entity class _Update
        /// Method map every attribute in source object to parameter
        /// Based on attribute name given in source object
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="obj">IN: source object</param>
        /// <returns>OUT: identyfikator wstawionej procedury (z insert lub update)</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task<int> InsertOrUpdateAsync<T>(this DapperRepository dapperRepository, T obj) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var identifierColumn = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (identifierColumn == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // ToList makes a separate list, so parameters can be removed from it below.
            var parameters = dapperRepository.BuildParametersOnlyDefined(obj).ToList();
            // The identifier parameter is found by a case-sensitive name match.
            var identifierParameter = parameters.FirstOrDefault(x => identifierColumn.ColumnName.Equals(x.ParameterName, StringComparison.InvariantCulture));
            // A null or DBNull identifier selects _Insert without the identifier parameter; any
            // other value selects _Update.
            if (identifierParameter.Value == null || identifierParameter.Value == DBNull.Value)
            {
                parameters.Remove(identifierParameter);
                string procedure = definition.Schema + "." + definition.Name + "_Insert";
                return (await dapperRepository.ExecuteProcedureAsync<int?>(procedure, parameters)).GetValueOrDefault();
            }
            // Columns flagged IsOnlyOnInsert are removed so _Update never receives them.
            definition.Descriptions.Where(x => x.IsOnlyOnInsert).ToList().ForEach(x =>
            {
                parameters.RemoveAll(y => x.ColumnName.Equals(y.ParameterName, StringComparison.InvariantCulture));
            });
            string procedure2 = definition.Schema + "." + definition.Name + "_Update";
            await dapperRepository.ExecuteProcedureAsync(procedure2, parameters);
            // The call returns the identifier that was passed in. The cast unboxes, so Value must
            // hold an int.
            return (int)identifierParameter.Value;
        }

        /// <summary>
        /// Method delete records using procedure named entity definition schema . entity class _Delete
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: identifier</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static void Delete<T>(this DapperRepository dapperRepository, int id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // The parameter is named after the identifier column, or is empty when ColumnName is
            // null, and carries the int id.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Delete".
            string procedure = definition.Schema + "." + definition.Name + "_Delete";
            dapperRepository.ExecuteProcedure(procedure, parameters);
        }

        /// <summary>
        /// Method delete records using procedure named entity definition schema . entity class _Delete
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: identifier</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task DeleteAsync<T>(this DapperRepository dapperRepository, int id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            // Only the first description marked IsIdentifier is used.
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Delete".
            string procedure = definition.Schema + "." + definition.Name + "_Delete";
            await dapperRepository.ExecuteProcedureAsync(procedure, parameters);
        }

        /// <summary>
        /// Method delete records using procedure named entity definition schema . entity class _Delete
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: Identifier</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static void Delete<T>(this DapperRepository dapperRepository, Guid id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Value holds a Guid here, so the identifier column's DbType must accept a Guid.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            // For example, Schema "dbo" and Name "Order" give "dbo.Order_Delete".
            string procedure = definition.Schema + "." + definition.Name + "_Delete";
            dapperRepository.ExecuteProcedure(procedure, parameters);
        }

        /// <summary>
        /// Method delete records using procedure named entity definition schema . entity class _Delete
        /// </summary>
        /// <typeparam name="T">IN: entity class name</typeparam>
        /// <param name="dapperRepository">IN: dapperRepository</param>
        /// <param name="id">IN: Identifier</param>
        /// <returns>OUT: Void</returns>
        /// <exception cref="IdentifierColumnNotFoundException">IN: typeof(T)</exception>
        public static async Task DeleteAsync<T>(this DapperRepository dapperRepository, Guid id) where T : class
        {
            if (dapperRepository == null)
            {
                throw new ArgumentNullException(nameof(dapperRepository));
            }
            var definition = dapperRepository.TableDefinitionContainer.Get<T>();
            var parameterDef = definition.Descriptions.FirstOrDefault(x => x.IsIdentifier);
            if (parameterDef == null)
            {
                throw new IdentifierColumnNotFoundException(typeof(T));
            }
            // Value holds a Guid here, so the identifier column's DbType must accept a Guid.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter(parameterDef.ColumnName ?? "", parameterDef.DbType)
                {
                    Value = id
                }
            };
            string procedure = definition.Schema + "." + definition.Name + "_Delete";
            await dapperRepository.ExecuteProcedureAsync(procedure, parameters);
        }
    }
}
