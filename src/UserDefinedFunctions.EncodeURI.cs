using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

public partial class UserDefinedFunctions
{
    /// <summary>
    /// URI编码
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    [Microsoft.SqlServer.Server.SqlFunction]
    [return: SqlFacet(MaxSize = -1)]
    public static SqlString CLRFEncodeURI([SqlFacet(MaxSize = -1)] SqlString str)
    {
        // A SQL NULL input gives SQL NULL.
        if (str.IsNull)
        {
            return SqlString.Null;
        }
        return new SqlString(Uri.EscapeDataString(str.ToString()));
    }
}
