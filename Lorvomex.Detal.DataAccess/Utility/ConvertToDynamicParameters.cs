/*
 * Builds a Dapper DynamicParameters object from a sequence of SqlParameter objects, adding each
 * one through the AddSqlParam extension.
 */
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using Dapper;
using Lorvomex.Detal.DataAccess.Extensions;

namespace Lorvomex.Detal.DataAccess.Utility;

public static class ConvertToDynamicParameters
{
    public static DynamicParameters FromSqlParameters(IEnumerable<SqlParameter> sqlParameters)
    {
        // Null or empty input returns null rather than an empty parameter set, so callers must
        // handle null.
        if (sqlParameters == null || !sqlParameters.Any())
        {
            return null;
        }

        var dynamicParameters = new DynamicParameters();
        foreach (var p in sqlParameters)
        {
            dynamicParameters.AddSqlParam(p);
        }

        return dynamicParameters;
    }
}
