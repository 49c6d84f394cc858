/*
 * Builds SqlParameter lists fluently: each method appends to the list it is called on and returns
 * that same list. The three context methods each add one NVarChar parameter. Its text joins the
 * user Guid, the version and the current local time, formatted yyyy-MM-dd HH:mm:ss.fff, with fixed
 * separators.
 */
using System.Data;
using System.Data.SqlClient;

namespace Lorvomex.Detal.DataAccess.Extensions;

public static class SqlParameterExt
{
    public static List<SqlParameter> AddParameter(
        this List<SqlParameter> sqlParameters, 
        string name, 
        SqlDbType dbType, 
        object value, 
        int? size = null)
    {
        // The size is passed only when given; otherwise the SqlParameter constructor without a
        // size is used.
        if (size.HasValue)
            sqlParameters.Add(new SqlParameter(name, dbType, size.Value) { Value = value });
        else
            sqlParameters.Add(new SqlParameter(name, dbType) { Value = value });

        return sqlParameters;
    }

    public static List<SqlParameter> AddParameter(this List<SqlParameter> sqlParameters, SqlParameter sqlParameter)
    {
        sqlParameters.Add(sqlParameter);
        return sqlParameters;
    }

    public static List<SqlParameter> AddParameterHmContext(this List<SqlParameter> sqlParameters, Guid userGuid, Version version)
    {
        string hmContext = $"{userGuid}@00000000-0000-0000-0000-000000000000${version}%ALF^0&{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}|0#1*";

        sqlParameters.Add(new SqlParameter("@contextInfo", SqlDbType.NVarChar)
        {
            Value = hmContext
        });

        return sqlParameters;
    }

    public static List<SqlParameter> AddParameterHmContextP(this List<SqlParameter> sqlParameters, Guid userGuid, Version version)
    {
        // Differs from AddParameterHmContext only in the parameter name and the last segment of
        // the text.
        string hmContext = $"{userGuid}@00000000-0000-0000-0000-000000000000${version}%ALF^0&{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}|0#0*";

        sqlParameters.Add(new SqlParameter("@contextInfoP", SqlDbType.NVarChar)
        {
            Value = hmContext
        });

        return sqlParameters;
    }

    public static List<SqlParameter> AddParameterHmContextA(this List<SqlParameter> sqlParameters, Guid userGuid, Version version)
    {
        // Builds the same text as AddParameterHmContext; only the parameter name differs.
        string hmContext = $"{userGuid}@00000000-0000-0000-0000-000000000000${version}%ALF^0&{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff")}|0#1*";

        sqlParameters.Add(new SqlParameter("@contextInfoA", SqlDbType.NVarChar)
        {
            Value = hmContext
        });

        return sqlParameters;
    }
}
