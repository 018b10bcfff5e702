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
        // A SQL NULL input turns into the text "Null" through SqlString.ToString and is then
        // encoded, not returned as NULL.
        return new SqlString(Uri.EscapeDataString(str.ToString()));
    }
}
