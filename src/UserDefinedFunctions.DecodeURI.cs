using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;


public partial class UserDefinedFunctions
{
    /// <summary>
    /// URI解码
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    [Microsoft.SqlServer.Server.SqlFunction]
    [return: SqlFacet(MaxSize = -1)]
    public static SqlString CLRFDecodeURI([SqlFacet(MaxSize = -1)] SqlString str)
    {
        // A SQL NULL input also gives SQL NULL. Malformed percent sequences are left as they are
        // rather than raising an error.
        if (str.IsNull)
        {
            return SqlString.Null;
        }
        return new SqlString(Uri.UnescapeDataString(str.ToString()));
    }
}
