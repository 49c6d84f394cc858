/*
 * Regenerates a table's data-access stored procedures by calling server-side generator procedures
 * named dbo.POS_TableCreateProcedureFor…, each given the target as "schema.table". There are three
 * variants: a standard set (count, update, insert, delete, retrieve, retrieve all), a set keyed on
 * one other column, and a set keyed on two columns. Each generator call gets its own freshly built
 * parameter list, with optional flags added only where that generator uses them. Read-only options
 * stop after the retrieval generators, so no write procedures are produced. SqlDbType overloads
 * pass the enum name as text to the string-based versions.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Dapper;
using Lorvomex.Detal.DataAccess.Abstractions;
using Lorvomex.Detal.DataAccess.Definitions;
using Lorvomex.Detal.DataAccess.Repositories;

namespace Lorvomex.Detal.DataAccess.Services;

public class ProcedureCreator : IProcedureCreator
{
	/// <summary>
	/// Together these form the qualifier of every generator call, e.g. "dbo." + "POS_" +
	/// "TableCreateProcedureForInsert" gives "dbo.POS_TableCreateProcedureForInsert".
	/// </summary>
	private const string PROCEDURE_PREFIX = "POS_";
	private const string PROCEDURE_SCHEMA = "dbo";

	private readonly IDapperRepository dapperRepository;

	public ProcedureCreator(IDapperRepository dapperRepository)
	{
		this.dapperRepository = dapperRepository;
	}

	/// <summary>
	/// Runs the generators in a fixed order: CountRows, then Update, Insert and Delete unless
	/// readOnly, then Retrieve and RetrieveAll. Each generator is called only after the previous
	/// call has returned.
	/// </summary>
	public void AlterProcedureDefinition(
		string tableName,
		string schemaName,
		bool readOnly = default,
		bool excludeInsertIdReturn = default,
		bool skipScreenData = default)
	{
		if (tableName == null)
		{
			throw new ArgumentNullException(nameof(tableName));
		}
		if (schemaName == null)
		{
			throw new ArgumentNullException(nameof(schemaName));
		}

		// The list is rebuilt before every call so that a flag added for one generator, such as
		// @excludeInsertIdReturn, is never sent to another.
		List<SqlParameter> parameters = getDefaultParameters(tableName, schemaName);
		var procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForCountRows";
		dapperRepository.ExecuteProcedure(procedureName, parameters);

		if (!readOnly)
		{
			parameters = getDefaultParameters(tableName, schemaName);
			procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForUpdate";
			dapperRepository.ExecuteProcedure(procedureName, parameters);

			parameters = getDefaultParameters(tableName, schemaName);
			// The flag is only sent when true; when false the parameter is left out entirely
			// rather than sent as 0.
			if (excludeInsertIdReturn)
				parameters.Add(new SqlParameter("@excludeInsertIdReturn", SqlDbType.Bit) { Value = true });
			procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForInsert";
			dapperRepository.ExecuteProcedure(procedureName, parameters);

			parameters = getDefaultParameters(tableName, schemaName);
			procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForDelete";
			dapperRepository.ExecuteProcedure(procedureName, parameters);
		}

		parameters = getDefaultParameters(tableName, schemaName);
		// @skipScreenData goes only to the Retrieve generator; RetrieveAll below always gets just
		// @TableName.
		if (skipScreenData)
			parameters.Add(new SqlParameter("@skipScreenData", SqlDbType.Bit) { Value = true });
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForRetrieve";
		dapperRepository.ExecuteProcedure(procedureName, parameters);

		parameters = getDefaultParameters(tableName, schemaName);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForRetrieveAll";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
	}

	public void AlterProcedureDefinitionOneKey(
		string tableName,
		string schemaName,
		string firstKey,
		string firstKeyType,
		bool readOnly = default)
	{
		if (tableName == null)
		{
			throw new ArgumentNullException(nameof(tableName));
		}
		if (schemaName == null)
		{
			throw new ArgumentNullException(nameof(schemaName));
		}
		if (firstKey == null)
		{
			throw new ArgumentNullException(nameof(firstKey));
		}

		// The same three parameters (@TableName, @fieldName, @fieldType) are rebuilt for each of
		// the up to three generator calls.
		List<SqlParameter> parameters = getDefaultParametersOneKey(tableName, schemaName, firstKey, firstKeyType);
		var procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForRetrieveByOtherField";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
		if (readOnly)
		{
			return;
		}

		parameters = getDefaultParametersOneKey(tableName, schemaName, firstKey, firstKeyType);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForInsertUpdateByOtherField";
		dapperRepository.ExecuteProcedure(procedureName, parameters);

		parameters = getDefaultParametersOneKey(tableName, schemaName, firstKey, firstKeyType);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForDeleteByOtherField";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
	}

	/// <summary>
	/// Converts the type with ToString, which yields the enum member name, e.g. SqlDbType.Int
	/// becomes "Int".
	/// </summary>
	public void AlterProcedureDefinitionOneKey(
		string tableName,
		string schemaName,
		string firstKey,
		SqlDbType firstKeyType,
		bool readOnly = default) => AlterProcedureDefinitionOneKey(tableName, schemaName, firstKey, firstKeyType.ToString(), readOnly);

	/// <summary>
	/// The checks cover both key names but not their types. Every generator here is given Equal for
	/// both comparisons, so each key is matched with "=". With onlyToRead set, only the
	/// RetrieveByTwoKeys generator runs.
	/// </summary>
	public void AlterProcedureDefinitionTwoKeys(
		string tableName,
		string schemaName,
		string firstKey,
		string firstKeyType,
		string secondKey,
		string secondKeyType,
		bool onlyToRead = default)
	{
		if (tableName == null)
		{
			throw new ArgumentNullException(nameof(tableName));
		}
		if (schemaName == null)
		{
			throw new ArgumentNullException(nameof(schemaName));
		}
		if (firstKey == null)
		{
			throw new ArgumentNullException(nameof(firstKey));
		}
		if (secondKey == null)
		{
			throw new ArgumentNullException(nameof(secondKey));
		}

		List<SqlParameter> parameters = getDefaultParametersTwoKeys(OperationType.Retrieve, tableName, schemaName, firstKey, firstKeyType, secondKey, secondKeyType, ComparisonType.Equal, ComparisonType.Equal);
		var procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForRetrieveByTwoKeys";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
		if (onlyToRead)
		{
			return;
		}

		parameters = getDefaultParametersTwoKeys(OperationType.Update, tableName, schemaName, firstKey, firstKeyType, secondKey, secondKeyType, ComparisonType.Equal, ComparisonType.Equal);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForUpdateByTwoKeys";
		dapperRepository.ExecuteProcedure(procedureName, parameters);

		// Insert gets only @TableName, @firstKey and @secKey; getDefaultParametersTwoKeys adds no
		// types or comparisons for it.
		parameters = getDefaultParametersTwoKeys(OperationType.Insert, tableName, schemaName, firstKey, firstKeyType, secondKey, secondKeyType, ComparisonType.Equal, ComparisonType.Equal);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForInsertByTwoKeys";
		dapperRepository.ExecuteProcedure(procedureName, parameters);

		parameters = getDefaultParametersTwoKeys(OperationType.Delete, tableName, schemaName, firstKey, firstKeyType, secondKey, secondKeyType, ComparisonType.Equal, ComparisonType.Equal);
		procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForDeleteByTwoKeys";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
	}

	/// <summary>
	/// Passes both SqlDbType values as their enum member names, e.g. SqlDbType.NVarChar becomes
	/// "NVarChar".
	/// </summary>
	public void AlterProcedureDefinitionTwoKeys(
		string tableName,
		string schemaName,
		string firstKey,
		SqlDbType firstKeyType,
		string secondKey,
		SqlDbType secondKeyType,
		bool onlyToRead = default) => AlterProcedureDefinitionTwoKeys(tableName, schemaName, firstKey, firstKeyType.ToString(), secondKey, secondKeyType.ToString(), onlyToRead);

	/// <summary>
	/// Runs just the RetrieveAll generator, the same call AlterProcedureDefinition ends with.
	/// </summary>
	public void AlterProcedureDefinitionRetrieveAll(string tableName, string schemaName)
	{
		if (tableName == null)
		{
			throw new ArgumentNullException(nameof(tableName));
		}
		if (schemaName == null)
		{
			throw new ArgumentNullException(nameof(schemaName));
		}

		List<SqlParameter> parameters = getDefaultParameters(tableName, schemaName);
		var procedureName = $"{PROCEDURE_SCHEMA}.{PROCEDURE_PREFIX}TableCreateProcedureForRetrieveAll";
		dapperRepository.ExecuteProcedure(procedureName, parameters);
	}

	/// <summary>
	/// Builds the single parameter every generator receives: the schema and table joined with a
	/// dot, without brackets, e.g. "sales" and "Orders" give "sales.Orders", as NVarChar(500).
	/// </summary>
	private List<SqlParameter> getDefaultParameters(string tableName, string schemaName)
	{
		return new List<SqlParameter>
				   {
					   new SqlParameter("@TableName", System.Data.SqlDbType.NVarChar, 500) { Value = $"{schemaName}.{tableName}" }
				   };
	}

	private List<SqlParameter> getDefaultParametersOneKey(
		string tableName,
		string schemaName,
		string firstKey,
		string firstKeyType)
	{
		List<SqlParameter> parameters = getDefaultParameters(tableName, schemaName);
		// The key column name and its type travel as plain text, so the type is whatever string
		// the caller or the SqlDbType overload produced.
		parameters.Add(new SqlParameter("@fieldName", System.Data.SqlDbType.NVarChar, 500) { Value = firstKey });
		parameters.Add(new SqlParameter("@fieldType", System.Data.SqlDbType.NVarChar, 500) { Value = firstKeyType });
		return parameters;
	}

	/// <summary>
	/// Adds both key names for every operation; key types and comparison operators are added only
	/// for Update, Retrieve and Delete.
	/// </summary>
	private List<SqlParameter> getDefaultParametersTwoKeys(
		OperationType type,
		string tableName,
		string schemaName,
		string firstKey,
		string firstKeyType,
		string secondKey,
		string secondKeyType,
		ComparisonType firstKeyComparisionType,
		ComparisonType secondKeyComparisonType)
	{
		List<SqlParameter> parameters = getDefaultParameters(tableName, schemaName);
		parameters.Add(new SqlParameter("@firstKey", System.Data.SqlDbType.NVarChar, 500) { Value = firstKey });
		parameters.Add(new SqlParameter("@secKey", System.Data.SqlDbType.NVarChar, 500) { Value = secondKey });

		if (type == OperationType.Update || type == OperationType.Retrieve ||
		type == OperationType.Delete)
		{
			parameters.Add(new SqlParameter("@firstKeyType", System.Data.SqlDbType.NVarChar, 500) { Value = firstKeyType });
			// The operator is sent as text such as "=" or ">=", produced by
			// recognizeComparisionType.
			parameters.Add(new SqlParameter("@firstKeyComparisonType", System.Data.SqlDbType.NVarChar, 500) { Value = recognizeComparisionType(firstKeyComparisionType) });
			parameters.Add(new SqlParameter("@secKeyType", System.Data.SqlDbType.NVarChar, 500) { Value = secondKeyType });
			parameters.Add(new SqlParameter("@secKeyComparisonType", System.Data.SqlDbType.NVarChar, 500) { Value = recognizeComparisionType(secondKeyComparisonType) });
		}

		return parameters;
	}

	/// <summary>
	/// Maps each comparison to its SQL operator; any value not listed falls back to "=".
	/// </summary>
	private string recognizeComparisionType(ComparisonType type)
	{
		return type switch
		{
			ComparisonType.Equal => "=",
			ComparisonType.NotEqual => "!=",
			ComparisonType.Greater => ">",
			ComparisonType.GreaterOrEqual => ">=",
			ComparisonType.Smaller => "<",
			ComparisonType.SmallerOrEqual => "<=",
			_ => "=",
		};
	}

	/// <summary>
	/// Selects which extra parameters getDefaultParametersTwoKeys builds.
	/// </summary>
	private enum OperationType
	{
		CountRows,
		Update,
		Insert,
		Delete,
		Retrieve
	}
}
