/*
 * Evaluates one workflow condition such as "money >= 50000" against a form's JSON and returns 1
 * when it holds, 0 when it does not. The condition is split at its operator into a key and a
 * value. Key and form type together pick the JSON property that supplies the form-side value, with
 * a fallback per key when the type isn't listed. The sides are then compared as decimals, as
 * comma-delimited lists, or as exact strings. A missing condition, type or operator counts as met.
 */
using System;
using System.Data.SqlTypes;
using Microsoft.SqlServer.Server;

using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

public partial class UserDefinedFunctions
{
    /// <summary>
    /// 工作流条件检查
    /// </summary>
    /// <param name="Condition">条件</param>
    /// <param name="Type">单据类型</param>
    /// <param name="Data">表单json</param>
    /// <returns></returns>
    [Microsoft.SqlServer.Server.SqlFunction]
    public static SqlInt32 fn_WR_Check_CLR(
        [SqlFacet(MaxSize = -1)] SqlString Condition,
        [SqlFacet(MaxSize = -1)] SqlString Data,
        SqlString Type)
    {
        // An absent condition means there is nothing to check, so it passes.
        if ((Condition.IsNull) || (Condition == ""))
        {
            return 1;
        }
        if ((Type.IsNull) || (Type == ""))
        {
            return 1;
        }

        string condition = Condition.Value;
        // A NULL form is read like any form that can't be parsed.
        string data = Data.IsNull ? null : Data.Value;
        string type = Type.Value;

        string op = "";
        string key = "";
        string value = "";
        bool isSuccess = true;

        // Operators are tried in this order, and the first one found wins. " in " and " contains "
        // need a space on each side, so "a in b" matches but "a in(b)" does not.
        if (condition.Contains(">="))
        {
            op = ">=";
        }
        else if (condition.Contains(" in "))
        {
            op = " in ";
        }
        else if (condition.Contains(" contains "))
        {
            op = " contains ";
        }
        else if (condition.Contains("=="))
        {
            op = "==";
        }
        else
        {
            isSuccess = false;
        }

        if (!isSuccess)
        {
            // A condition with no known operator passes.
            return 1;
        }

        // Splits at the first occurrence of the operator. Example: "Money >= 5000" gives key
        // "Money" and value "5000".
        key = condition.Substring(0, condition.IndexOf(op)).Trim();
        value = condition.Substring(condition.IndexOf(op) + op.Length).Trim();

        string valueDataStr = "";

        //解析Datastr得到数值
        try
        {
            // If parsing fails, valueDataStr stays "". A ">=" check then fails to parse and gives
            // 0, and "==" compares "" with the value.
            JObject json = JObject.Parse(data);


            // Keys and form types are matched case-insensitively by lower-casing both sides.
            if (key.ToLower() == "money")
            {
                // Fallback for types not listed, so such a form compares as 100000000. If a listed
                // property is missing, ToString throws before the assignment and this fallback
                // also stays.
                valueDataStr = "100000000";
                if (type.ToLower() == "expense" || type.ToLower() == "expensetrip")
                {
                    valueDataStr = json["ExpenseAmount"].ToString();
                }
                else if (type.ToLower() == "contract")
                {
                    valueDataStr = json["HtAmount"].ToString();
                }
                else if (type.ToLower() == "htfkapply" || type.ToLower() == "fyhtfkapply")
                {
                    valueDataStr = json["PayAmount"].ToString();
                }
                else if (type.ToLower() == "htalter")
                {
                    valueDataStr = json["AlterAmountBz"].ToString();
                }
                else if (type.ToLower() == "loan")
                {
                    valueDataStr = json["LoanAmount"].ToString();
                }
                else if (type.ToLower() == "purchaserequest" || type.ToLower() == "newpurchaserequest")
                {
                    valueDataStr = json["purchaseAmount"].ToString();
                }
                else if (type.ToLower() == "Dept2DeptAdjust".ToLower())
                {
                    valueDataStr = json["CurrAdjustAmount"].ToString();
                }
                else if (type.ToLower() == "POHTFKPply".ToLower())
                {
                    valueDataStr = json["ApplyAmountBz"].ToString();
                }
                else if (type.ToLower() == "BidderNamelist".ToLower() ||
                    //开标记录表
                    type.ToLower() == "biddocument".ToLower() ||
                    //异议申诉
                    type.ToLower() == "bidexception".ToLower() ||

                    //开标流程记录表
                    type.ToLower() == "bidstart".ToLower() ||

                    //合同发起需求书
                    type.ToLower() == "contractreq".ToLower() ||

                    //货物类电子交付物需求
                    type.ToLower() == "deliverablemeetingreq".ToLower() ||

                    //标书审核记录表
                    type.ToLower() == "techdocument".ToLower() ||

                    //结果确认表
                    type.ToLower() == "winnerlist".ToLower() ||
                     //单一来源
                    type.ToLower() == "MonopolyBid".ToLower())
                {
                    // These bid-related types all carry their amount in Flex6.
                    valueDataStr = json["Flex6"].ToString();
                }
                else if (type.ToLower() == "powhtfkapply")
                {
                    valueDataStr = json["ApplyAmountBz"].ToString();
                }
                else if (type.ToLower() == "pohtfkapply")
                {
                    valueDataStr = json["ApplyAmountBz"].ToString();
                }
                else if (type.ToLower() == "htlittlealter" || type.ToLower() == "htygalter")
                {
                    valueDataStr = json["YgAmount"].ToString();
                }
                else if (type.ToLower() == "htpoalter")
                {
                    valueDataStr = json["AlterAmount"].ToString();
                }
                else if (type.ToLower() == "fy")
                {
                    valueDataStr = json["ItemAmount"].ToString();
                }
                else if (type.ToLower() == "letter")
                {
                    valueDataStr = json["BudgetAmount"].ToString();
                }
                else if (type.ToLower() == "htbalance")
                {
                    valueDataStr = json["BalanceAmountBz"].ToString();
                }
                else if (type.ToLower() == "budgetcostadjust")
                {
                    valueDataStr = json["TargetCost"].ToString();
                }
                else if (type.ToLower() == "order")
                {
                    valueDataStr = json["HtAmountBz"].ToString();
                }
                else if (type.ToLower() == "sporadicpurchase")
                {
                    valueDataStr = json["RequisitionAmount"].ToString();
                }
            }

            else if (key.ToLower() == "day")
            {
                // The changeshift check below is a separate if, not an else-if. Its type differs
                // from every type listed here, so at most one of the two assignments runs.
                valueDataStr = "100000000";
                if (type.ToLower() == "askforleave" ||
                    type.ToLower() == "businesstrip" ||
                    type.ToLower() == "newaskforleave" ||
                    type.ToLower() == "newbusinesstrip" ||

                    type.ToLower() == "overtimework" ||
                    type.ToLower() == "gooutapply")
                {
                    valueDataStr = json["totalDate"].ToString();
                }
                if (type.ToLower() == "changeshift")
                {
                    valueDataStr = json["ChangeShiftDays"].ToString();
                }
            }
            else if (key.ToLower() == "project")
            {
                // Fallback for types that carry no project id.
                valueDataStr = "-1";
                if (type.ToLower() == "expense" || type.ToLower() == "contract" ||
                    type.ToLower() == "htfkapply" || type.ToLower() == "htalter" || type.ToLower() == "loan")
                {
                    valueDataStr = json["ProjID"].ToString();
                }
            }
            else if (key.ToLower() == "cost")
            {
                valueDataStr = "";
                if (type.ToLower() == "expense" || type.ToLower() == "contract" ||
                    type.ToLower() == "htfkapply" || type.ToLower() == "htalter")
                {
                    // Joins the CostID of each row with commas. Example: rows with 7 and 9 give
                    // "7,9", which suits the " contains " check. If a row lacks CostID, the
                    // exception keeps the ids joined so far.
                    JArray deptCostUseDtl = (JArray)json["DeptCostUseDtl"];

                    foreach (JObject item in deptCostUseDtl)
                    {

                        string cost = item["CostID"].ToString();
                        if (valueDataStr != "")
                        {
                            valueDataStr += ",";
                        }
                        valueDataStr += cost;
                    }
                }
                else if (type.ToLower() == "loan")
                {
                    valueDataStr = json["CostID"].ToString();
                }
            }
            else if (key.ToLower() == "type")
            {
                valueDataStr = "";
                if (type.ToLower() == "askforleave" || type.ToLower() == "newaskforleave")
                {
                    // The string cast gives null for a missing leaveType. A null never equals a
                    // condition value under "==", and in a list check it reads as an empty entry.
                    valueDataStr = (string)json["leaveType"];
                }
            }

            //审批员替换
            else if (key.ToLower() == "approverswitch")
            {
                try
                {
                    // The inner catch handles a providerSwitch that can't be cast to a string,
                    // leaving valueDataStr as "".
                    valueDataStr = (string)json["providerSwitch"];//合作伙伴调查表的providerSwitch
                }
                catch (Exception ex){}  //暂时预留
            }
            //注资比例
            else if (key.ToLower() == "rate")
            {
                // This key has no fallback, so an unlisted type leaves "" and a ">=" check gives
                // 0.
                if (type.ToLower() == "projectriskassessment")
                {
                    valueDataStr = json["Payment"].ToString();//项目立项报告风险评估Payment
                }
                else if (type.ToLower() == "bidplan")
                {
                    valueDataStr = json["PlanRate"].ToString();//计划投资比例
                }
                else if (type.ToLower() == "providerinvestigateresult")
                {
                    valueDataStr = json["PlanRate"].ToString();
                }
            }
        }
        catch (Exception ex)
        {
        }

        // Stays 0 when the comparison itself throws, for example when decimal.Parse rejects either
        // side.
        int isConditionSuccess = 0;

        //依据条件判断条件是否满足
        try
        {
            if (op == ">=")
            {
                // Example: ExpenseAmount 12000.5 against "money >= 10000" gives 1.
                if (decimal.Parse(valueDataStr) >= decimal.Parse(value))
                    isConditionSuccess = 1;
                else
                    isConditionSuccess = 0;
            }

            else if (op == " in ")
            {
                //显示条件包含字符串规则说明：将 用户配置条件 和 单据数据 用","分割后，再加上尾","后调用contains
                //比如：用户配置条件是“1,2,3,4”， 单据数据是“1”，则转换为  ",1,2,3,4," 和 ",1," 后调用contains
                string valueConditionForContain = "," + value + ",";
                // Spaces are kept as written. A condition list "1, 2" becomes ",1, 2,", which does
                // not contain ",2,", so a form value of 2 fails.
                string valueDataForContain = "," + valueDataStr + ",";
                if (valueConditionForContain.Contains(valueDataForContain))
                    isConditionSuccess = 1;
                else
                    isConditionSuccess = 0;
            }

            else if (op == " contains ")
            {
                //显示条件包含字符串规则说明：将 用户配置条件 和 单据数据 用","分割后，再加上尾","后调用contains
                //比如：单据数据是“1,2,3,4”，用户配置条件是“1”，则转换为  ",1,2,3,4," 和 ",1," 后调用contains
                string valueConditionForContain = "," + value + ",";
                string valueDataForContain = "," + valueDataStr + ",";
                // The direction is reversed from " in ". Form costs "7,9" with "cost contains 9"
                // become ",7,9," and ",9,", so the result is 1.
                if (valueDataForContain.Contains(valueConditionForContain))
                    isConditionSuccess = 1;
                else
                    isConditionSuccess = 0;
            }

            else if (op == "==")
            {
                // The comparison is exact and case-sensitive: "Sick" against "sick" gives 0.
                if (valueDataStr == value)
                    isConditionSuccess = 1;
                else
                    isConditionSuccess = 0;
            }
        }
        catch (Exception ex) { }

        // 1 means the condition holds, 0 means it does not. Missing inputs already returned 1
        // above.
        return isConditionSuccess;
    }
}
