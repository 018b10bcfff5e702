/*
 * Returns, as text, the value of one top-level property of a JSON object. It gives SQL NULL when
 * either input is NULL, the data isn't a JSON object, or the key is absent.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

public partial class UserDefinedFunctions
{
    /// <summary>
    /// 解析json
    /// </summary>
    /// <param name="data"></param>
    /// <param name="key"></param>
    /// <returns></returns>
    [Microsoft.SqlServer.Server.SqlFunction]
    [return: SqlFacet(MaxSize = -1)]
    public static SqlString fn_JsonProperty_CLR([SqlFacet(MaxSize = -1)] SqlString data, [SqlFacet(MaxSize = -1)] SqlString key)
    {
        try
        {
            JObject obj = JObject.Parse(data.Value);
            // String values come back without quotes, while objects and arrays come back as their
            // JSON text.
            return new SqlString (obj[key.Value].ToString());
        }
        catch (Exception ex) {
            return SqlString.Null;
        }
        
        
    }
}
