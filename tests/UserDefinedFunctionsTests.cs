/*
 * Calls the user-defined functions through their SqlString interface: JSON property lookup, the
 * rule check that picks a JSON field by condition keyword and document type, and URI
 * percent-encoding both ways.
 */
using System.Data.SqlTypes;
using Xunit;

public class UserDefinedFunctionsTests
{
    [Fact]
    public void JsonProperty_GivesTheKeysValueOrNull()
    {
        Assert.Equal("Ann", UserDefinedFunctions.fn_JsonProperty_CLR(new SqlString("{\"name\":\"Ann\",\"age\":3}"), new SqlString("name")).Value);
        // Malformed JSON and a missing key both give SQL NULL rather than an error.
        Assert.True(UserDefinedFunctions.fn_JsonProperty_CLR(new SqlString("{\"name\":"), new SqlString("name")).IsNull);
        Assert.True(UserDefinedFunctions.fn_JsonProperty_CLR(new SqlString("{\"name\":\"Ann\"}"), new SqlString("age")).IsNull);
    }

    /// <summary>
    /// For money, expense reads ExpenseAmount and contract reads HtAmount, so the 4999 row fails.
    /// CostID 12 matches neither 1 nor the list 1,2, so cost values compare whole. An empty
    /// condition or type, or a condition without an operator, yields 1. Non-JSON or NULL data
    /// yields 0.
    /// </summary>
    [Theory]
    [InlineData("money >= 5000", "{\"ExpenseAmount\":6000,\"HtAmount\":1}", "expense", 1)]
    [InlineData("money >= 5000", "{\"ExpenseAmount\":6000,\"HtAmount\":4999}", "contract", 0)]
    [InlineData("cost in 3,7,9", "{\"DeptCostUseDtl\":[{\"CostID\":7}]}", "expense", 1)]
    [InlineData("cost in 1,2", "{\"DeptCostUseDtl\":[{\"CostID\":12}]}", "expense", 0)]
    [InlineData("cost contains 7", "{\"DeptCostUseDtl\":[{\"CostID\":3},{\"CostID\":7}]}", "contract", 1)]
    [InlineData("cost contains 1", "{\"DeptCostUseDtl\":[{\"CostID\":12}]}", "contract", 0)]
    [InlineData("day == 2", "{\"totalDate\":\"2\"}", "askforleave", 1)]
    [InlineData("day == 2", "{\"totalDate\":\"3\"}", "businesstrip", 0)]
    [InlineData("", "{}", "expense", 1)]
    [InlineData("money >= 5000", "{}", "", 1)]
    [InlineData("money 5000", "{}", "expense", 1)]
    [InlineData("money >= 5000", "not json", "expense", 0)]
    [InlineData("money >= 5000", null, "expense", 0)]
    public void WR_Check_ComparesTheFieldThatKeyAndTypeChoose(string condition, string data, string type, int expected)
    {
        Assert.Equal(expected, UserDefinedFunctions.fn_WR_Check_CLR(new SqlString(condition), new SqlString(data), new SqlString(type)).Value);
    }

    [Fact]
    public void EncodeAndDecodeURI_EscapeSpacesReservedAndNonAsciiEachWay()
    {
        string text = "a b/c?d=e&f 中文é";
        // Spaces become %20, the reserved characters / ? = & are escaped, and non-ASCII characters
        // become their UTF-8 bytes; decoding must restore the text exactly.
        string encoded = "a%20b%2Fc%3Fd%3De%26f%20%E4%B8%AD%E6%96%87%C3%A9";
        Assert.Equal(encoded, UserDefinedFunctions.CLRFEncodeURI(new SqlString(text)).Value);
        Assert.Equal(text, UserDefinedFunctions.CLRFDecodeURI(new SqlString(encoded)).Value);
        Assert.True(UserDefinedFunctions.CLRFEncodeURI(SqlString.Null).IsNull);
        Assert.True(UserDefinedFunctions.CLRFDecodeURI(SqlString.Null).IsNull);
    }
}
