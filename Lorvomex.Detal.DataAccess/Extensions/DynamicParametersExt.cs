/*
 * Adds parameters to a Dapper DynamicParameters bag after converting SqlDbType to DbType through
 * ConvertToDbType. If a type has no conversion, the parameter is not added and
 * DbTypeNotRecognizableException is thrown with the parameter's name.
 */
using Dapper;
using Lorvomex.Detal.DataAccess.Exceptions;
using Lorvomex.Detal.DataAccess.Utility;
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.DataAccess.Extensions;

public static class DynamicParametersExt
{
    public static void AddSqlParam(this DynamicParameters dynamicParameters, string name, SqlDbType type, object val)
    {
        var converted = ConvertToDbType.FromSqlDbType(type);

        if (!converted.HasValue)
            throw new DbTypeNotRecognizableException(type, name);

        dynamicParameters.Add(name, val, dbType: converted);
    }

    public static void AddSqlParam(this DynamicParameters dynamicParameters, SqlParameter sqlParameter)
    {
        var converted = ConvertToDbType.FromSqlDbType(sqlParameter.SqlDbType);

        if (!converted.HasValue)
            throw new DbTypeNotRecognizableException(sqlParameter.SqlDbType, sqlParameter.ParameterName);

        // Direction and size are copied from the SqlParameter, so output parameters and sized
        // parameters keep their settings.
        dynamicParameters.Add(
            sqlParameter.ParameterName,
            sqlParameter.Value,
            dbType: converted,
            direction: sqlParameter.Direction,
            size: sqlParameter.Size
        );
    }
}
