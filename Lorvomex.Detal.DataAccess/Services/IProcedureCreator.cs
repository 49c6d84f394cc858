/*
 * Declares altering stored procedure definitions for a table in a schema: a general form with
 * flags, forms keyed by one or two columns, and one for retrieving all rows. The keyed forms come
 * in two overloads each, taking every key type either as a string or as a SqlDbType.
 */
using System.Data;

namespace Lorvomex.Detal.DataAccess.Services;

public interface IProcedureCreator
{
    void AlterProcedureDefinition(string tableName, string schemaName, bool readOnly = false,
        bool excludeInsertIdReturn = false, bool skipScreenData = false);

    void AlterProcedureDefinitionOneKey(string tableName, string schemaName, string firstKey,
        string firstKeyType, bool readOnly = false);

    void AlterProcedureDefinitionOneKey(string tableName, string schemaName, string firstKey,
        SqlDbType firstKeyType, bool readOnly = false);

    void AlterProcedureDefinitionTwoKeys(string tableName, string schemaName, string firstKey, string firstKeyType, string secondKey,
        string secondKeyType, bool onlyToRead = false);

    void AlterProcedureDefinitionTwoKeys(string tableName, string schemaName, string firstKey, SqlDbType firstKeyType, string secondKey,
        SqlDbType secondKeyType, bool onlyToRead = false);

    void AlterProcedureDefinitionRetrieveAll(string tableName, string schemaName);
}
