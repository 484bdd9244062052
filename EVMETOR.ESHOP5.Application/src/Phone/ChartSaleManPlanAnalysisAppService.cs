/*
 * Builds the SQL and parameters for a phone chart of each salesperson's sales or gross-profit
 * target against achieved amounts for a year or a month. GetSqlString assembles one template whose
 * four slots take the WHERE tail, the period key expression, the target and achieved columns, and
 * the target column to group by. GetParams supplies @year_month and the optional @oper_id.
 * Achieved amounts come from t_im_flow rows of type SO or RI, matched to a target through
 * order_man.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 营业员计划分析图表查询服务类
    /// </summary>
    public class ChartSaleManPlanAnalysisAppService : BasePhoneReportAppService<ChartSaleManPlanAnalysisDTO>
    {
        /// <summary>
        /// Returns an empty string when target_type is absent or blank.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                // target_category is read without a key check and must be present; "2" selects
                // profit columns, anything else sales.
                string queryType = conditions["target_category"].ToObject<string>().Trim();
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                StringBuilder sqlString = new StringBuilder();
                // Slot {0} is filled from groupConditions, {1} from selectConditions, {2} from
                // whereConditions and {3} from selectGroupConditions. In the inner CASE, db_no '+'
                // adds -sheet_amt and '-' adds sheet_amt; any other db_no gives NULL, which SUM
                // skips.
                sqlString.Append(@"select t.year_month,t.code_id,c.oper_name as codeName,t.plan_type,
                        {2}
                        from t_da_sale_target t
                        left join 
                        (Select {1}as oper_date,order_man,
                        SUM(CASE db_no WHEN '+' THEN -sheet_amt   --出库(销售)
                        WHEN '-' THEN sheet_amt    --入库（退货）
                        END)as sale_amt,
                        SUM(profit_amt)as profit_amt 
                        from t_im_flow d
                        where trans_no in('SO','RI') 
                        group by order_man,{1}
                        )b 
                        on b.order_man = t.code_id and t.year_month=b.oper_date
                        inner join t_sys_operator c on t.code_id=c.oper_id
                        where t.plan_type='4'{0}
                        group by t.year_month,t.code_id,t.plan_type,c.oper_name,{3}
                         ");
                StringBuilder groupConditions = new StringBuilder();
                StringBuilder whereConditions = new StringBuilder();
                StringBuilder selectConditions = new StringBuilder();
                StringBuilder selectGroupConditions = new StringBuilder();
                // A year keeps the first four characters of the style-120 date text and a month
                // keeps seven (yyyy-mm), matching t.year_month.
                selectConditions.Append(targetType == "target_year" ? "CONVERT(VARCHAR(4),oper_date,120)" : "CONVERT(VARCHAR(7),oper_date,120)");
                // This starts the {0} text, so it begins with " and" to follow plan_type='4'.
                groupConditions.Append(targetType == "target_year" ? " and t.time_type='1'" : " and t.time_type='0'");
                if (queryType == "2")
                {
                    // Unlike the branch and category charts, the ratio is not converted to
                    // decimal(16,4). Example: target 500 with 250 achieved gives finish_rate 0.5;
                    // a zero target gives '0.00'.
                    whereConditions.Append(@"t.profit_amt as target_amt,
                        sum(isnull(b.profit_amt,0.00))as finish_amt,
                        case when t.profit_amt=0 then '0.00' else sum(isnull(b.profit_amt,0.00))/isnull(t.profit_amt,1)  end as finish_rate");
                    // The target column is selected without aggregation, so it must appear in the
                    // GROUP BY through {3}.
                    selectGroupConditions.Append("t.profit_amt");
                }
                else
                {
                    whereConditions.Append(@"t.sale_amt as target_amt,
                        sum(isnull(b.sale_amt,0.00)) as finish_amt,
                        case when t.sale_amt=0 then '0.00' else sum(isnull(b.sale_amt,0.00))/isnull(t.sale_amt,1)  end as finish_rate");
                    selectGroupConditions.Append("t.sale_amt");
                }
                
                if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
                {
                    // Exact match on the operator id, not a prefix match.
                    groupConditions.Append(" AND t.code_id = @oper_id ");
                }
                groupConditions.Append(" AND t.year_month= @year_month ");
                // Visibility tests left(c.branch_no,4), the operator's branch from t_sys_operator,
                // rather than the target code; an empty grant result adds 1=2 and returns no rows.
                string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                if (currentOperId != "1001")
                {
                    if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                groupConditions.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                            }
                            else
                            {
                                groupConditions.Append(" AND left(c.branch_no,4)=" + branchNo);
                            }
                        }
                        else
                            groupConditions.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            groupConditions.Append(" AND left(c.branch_no,4) IN(" + branchNo + ")");
                            groupConditions.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                        }
                        else
                            groupConditions.Append(" AND 1=2");
                    }
                    else if (currentBranchNo == "0000")
                    {
                        if (!string.IsNullOrEmpty(branchNo))
                        {
                            groupConditions.Append(" AND left(c.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                        }
                        else
                            groupConditions.Append(" AND 1=2");

                    }
                }
                // The argument order decides which builder fills which slot.
                string returnValue = string.Format(sqlString.ToString(), groupConditions.ToString(), selectConditions.ToString(), whereConditions.ToString(), selectGroupConditions.ToString());
                return returnValue;
            }
            return string.Empty;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> paraList = new List<SqlParameter>();
            if (conditions.ContainsKey("target_type") && !string.IsNullOrEmpty(conditions["target_type"].ToObject<string>().Trim()))
            {
                string targetType = conditions["target_type"].ToObject<string>().Trim();
                if (targetType == "target_year")
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["year"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
                else
                {
                    paraList.Add(new SqlParameter("@year_month", conditions["month"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 8 });
                }
            }
            else
            {
                throw new Exception("请选择要查询的目标类型！");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                // Operator id, sent as varchar of size 6.
                paraList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 6 });
            }
            return paraList;
        }

        /// <summary>
        /// No default sort column is supplied.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }

    /// <summary>
    /// 营业员计划分析图表查询服务类DTO
    /// </summary>
    public class ChartSaleManPlanAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// finish_amt, target_amt, codeName and finish_rate match the SELECT aliases.
        /// </summary>
        public decimal? finish_amt { get; set; }
        public decimal? target_amt { get; set; }
        public string codeName { get; set; }
        public decimal? finish_rate { get; set; }
    }
}
