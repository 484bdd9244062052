/*
 * Builds the SQL text, parameters, totals expression and default sort for a report of card-holder
 * sales per member and four-character branch. GetSqlString fills a template whose subquery a
 * groups sales flows by member and branch, while subquery b totals all card sales in the same
 * scope; each a row is paired with b's single row to compute shares. Date and permission filters
 * reach both subqueries, but member and branch filters reach only a, so each share compares one
 * member with all card holders. GetParams tests the same keys in the same way, keeping the
 * parameters in step with the placeholders.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipCustomerConsumeBranchAppService
        : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipCustomerConsumeBranchDTO>
    {
        /// <summary>
        /// Returns the template with {0} set to the WHERE clause in both subqueries and {1} set to
        /// the member and branch filters in subquery a. Each condition is read as a trimmed string,
        /// so a key that is present but blank or whitespace adds no filter.
        /// </summary>
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Subquery a LEFT JOINs member, type, salesman and branch data onto the sales flow and
            // joins branch info on LEFT(branch_no, 4). Because a and b are listed with a comma and
            // b has no GROUP BY, b is always one row and every a row gets the same totals.
            // Multiplying the counts by 1.00 makes qty_rate a decimal fraction; integer division
            // would turn 3/12 into 0. branch_clsname takes the first matching area row, or NULL
            // when there is none.
            string sql = "" +
                        " \r\n                        SELECT  a.card_id ,\r\n                                a.card_no ,\r\n                                dbo.fn_getName_Tel_Show('0',a.vip_name) as vip_name ,\r\n                                a.card_type ,\r\n                                a.type_name ,\r\n                                dbo.fn_getName_Tel_Show('1',a.mobile) as mobile ,\r\n                                a.sale_id ,\r\n                                a.sale_name ,\r\n                                a.branch_no ,\r\n                                a.branch_name ,\r\n                                a.branch_clsno ,\r\n                                ( SELECT TOP 1\r\n                                            branch_clsname\r\n                                  FROM      t_bd_branch_area\r\n                                  WHERE     branch_clsno = a.branch_clsno\r\n                                ) AS branch_clsname ,\r\n                                a.pos_qty ,\r\n                                b.sum_qty AS sum_qty ,\r\n                                ( CASE ISNULL(b.sum_qty, 0)\r\n                                    WHEN 0 THEN 0\r\n                                    ELSE ( a.pos_qty * 1.00 ) / ( b.sum_qty * 1.00 )\r\n                                  END ) AS qty_rate ,\r\n                                a.pos_amt ,\r\n                                b.sum_amt AS sum_amt ,\r\n                                ( CASE ISNULL(b.sum_amt, 0)\r\n                                    WHEN 0 THEN 0\r\n                                    ELSE a.pos_amt / b.sum_amt\r\n                                  END ) AS amt_rate ,\r\n                                ( CASE ISNULL(a.pos_qty, 0)\r\n                                    WHEN 0 THEN 0\r\n                                    ELSE a.pos_amt / a.pos_qty\r\n                                  END ) AS avg_price \r\n                        FROM    ( SELECT    t_rm_saleflow.card_id ,\r\n                                            t_rm_vip_info.card_no ,\r\n                                            t_rm_vip_info.vip_name ,\r\n                                            t_rm_vip_info.card_type ,\r\n                                            t_rm_vip_type.type_name ,\r\n                                            t_rm_vip_info.mobile ,\r\n                                            t_rm_vip_info.sale_id ,\r\n                                            t_rm_saleman.sale_name ,\r\n                                            LEFT(t_rm_saleflow.branch_no, 4) AS branch_no ,\r\n                                            t_bd_branch_info.branch_name ,\r\n                                            t_bd_branch_info.branch_clsno ,\r\n                                            SUM(CASE t_rm_saleflow.sell_way\r\n                                                  WHEN 'A' THEN sale_money\r\n                                                  WHEN 'B' THEN -sale_money\r\n                                                  ELSE 0\r\n                                                END) AS pos_amt ,\r\n                                            COUNT(DISTINCT t_rm_saleflow.flow_no) AS pos_qty\r\n                                  FROM      t_rm_saleflow WITH ( NOLOCK )\r\n                                            LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id\r\n                                            LEFT JOIN t_rm_vip_type WITH ( NOLOCK ) ON t_rm_vip_type.type_id = t_rm_vip_info.card_type\r\n                                            LEFT JOIN t_rm_saleman WITH ( NOLOCK ) ON t_rm_vip_info.sale_id = t_rm_saleman.sale_id\r\n                                            LEFT JOIN t_bd_branch_info WITH ( NOLOCK ) ON ( t_bd_branch_info.branch_no = LEFT(t_rm_saleflow.branch_no,\r\n                                                                                      4) )\r\n                                            {0}{1}\r\n                                  GROUP BY  t_rm_saleflow.card_id ,\r\n                                            t_rm_vip_info.card_no ,\r\n                                            t_rm_vip_info.vip_name ,\r\n                                            t_rm_vip_info.card_type ,\r\n                                            t_rm_vip_type.type_name ,\r\n                                            t_rm_vip_info.mobile ,\r\n                                            t_rm_vip_info.sale_id ,\r\n                                            t_rm_saleman.sale_name ,\r\n                                            LEFT(t_rm_saleflow.branch_no, 4) ,\r\n                                            t_bd_branch_info.branch_name ,\r\n                                            t_bd_branch_info.branch_clsno\r\n                                ) a ,\r\n                                ( SELECT    SUM(CASE sell_way\r\n                                                  WHEN 'A' THEN sale_money\r\n                                                  WHEN 'B' THEN -sale_money\r\n                                                  ELSE 0\r\n                                                END) AS sum_amt ,\r\n                                            COUNT(DISTINCT flow_no) AS sum_qty\r\n                                  FROM      t_rm_saleflow WITH ( NOLOCK )\r\n                                            LEFT JOIN t_rm_vip_info WITH ( NOLOCK ) ON t_rm_vip_info.card_id = t_rm_saleflow.card_id\r\n                                            {0}\r\n                                ) b";

            // sbWhere collects the fragments for {0} and sbVip those for {1}. Each fragment starts
            // with AND so it can follow the fixed WHERE prefix built below.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbVip = new StringBuilder();
            #region vip信息过滤条件
            // A filter is appended only when its key exists and its trimmed value is non-empty.
            // GetParams applies the identical test, so every @name placed here also gets a value
            // there.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_saleflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t_rm_saleflow.oper_date <= @endDate ");
            }
            // These LIKE tests receive values that GetParams suffixes with %, making them prefix
            // matches: card_no 88 matches 8812 but not 1288.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_rm_vip_info.mobile LIKE @mobile");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // sale_man and branch_clsno refer to t_rm_saleman and t_bd_branch_info, which are
                // joined only in subquery a. They have to stay in sbVip, because subquery b cannot
                // resolve them.
                sbVip.Append(" AND t_rm_saleman.sale_id LIKE @sale_man");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This prefix match runs on the full sales flow branch number, not on the
                // four-character grouping form, so branch_no 1234 keeps all 1234xx flows.
                sbVip.Append(" AND t_rm_saleflow.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                sbVip.Append(" AND t_bd_branch_info.branch_clsno like @branch_clsno");
            }
            #endregion

            //增加门店过滤条件
            string grantBranchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Permission filters go into sbWhere, so they restrict the member rows and the totals
            // alike. When currentOperId is "1001" none is added. In each branch case below, an
            // empty grantBranchNoStr appends 1=2, which makes the query return no rows.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // grantBranchNoStr is written straight into the SQL text rather than passed as
                    // a parameter. It must therefore already be a SQL value for the = comparisons
                    // and a comma-separated list for the IN case.
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        //如果是门店各主，权限级别不再是门店级，提高为连锁级。
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // The subquery admits each branch whose branch_header equals the
                            // granted value, plus the granted branch itself when its trade_type is
                            // '1'.
                            sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranchNoStr + " or (trade_type = '1' and branch_no =" + grantBranchNoStr + ") )");
                        }
                        else
                        {
                            // Otherwise only flows whose four-character branch equals the granted
                            // value pass.
                            sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4)=" + grantBranchNoStr);
                        }
                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // This case is reached for branch "0000" with an area login, and its test
                    // comes before the plain "0000" case, which would otherwise catch it. Flows
                    // must be in the granted list and must not be at a branch whose trade_type is
                    // '1'.
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) IN(" + grantBranchNoStr+")");
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");

                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here the granted string is only tested for emptiness and is not inserted. A
                    // flow is excluded when its branch is listed with a branch_header other than
                    // '0000' or with trade_type '1'.
                    if (!string.IsNullOrEmpty(grantBranchNoStr))
                    {
                        sbWhere.Append(" AND left(t_rm_saleflow.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");

                    }
                    else
                    {
                        sbWhere.Append(" AND 1=2");
                    }
                }
            }


            // The WHERE clause, including the non-empty card_id check, is always present, so
            // vipStr, which begins with " AND", always has a WHERE in front of it.
            string whereStr = string.Format(" WHERE 1=1 AND ISNULL(t_rm_saleflow.card_id,'')<>'' {0}", sbWhere.ToString());
            // vipStr is empty when no member filter was given, which leaves {1} blank in subquery
            // a.
            string vipStr = sbVip.Length > 0 ? string.Format(" {0}", sbVip.ToString()) : "";

            string result = string.Format(sql, whereStr, vipStr);


            return result;
        }
        /// <summary>
        /// Aggregate column list for the report totals. avg_price is recomputed as total amount
        /// over total count, 0 when the count sum is 0, rather than averaging row averages: rows of
        /// 70 over 1 and 30 over 3 give 100 over 4, which is 25.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(pos_amt) AS pos_amt,SUM(pos_qty) AS pos_qty,(case SUM(pos_qty) when 0 then 0 else SUM(pos_amt) / SUM(pos_qty) end)  as avg_price";
        }
        /// <summary>
        /// Sorting by card_id places each member's branch rows next to each other.
        /// </summary>
        protected override string GetDefaultSort()
        {
			return "card_id";
        }

        /// <summary>
        /// Builds the SqlParameter list for the placeholders GetSqlString emits. time is used only
        /// to cap an end date of today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? paraValue = conditions["beginDate"].ToObject<DateTime?>();
                // When the conversion yields null, this fallback is used so that the @beginDate
                // placeholder still receives a value.
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);
                if (paraValue.HasValue)
                {
                    beginDt = paraValue.Value;
                }

                parameters.Add(new SqlParameter("@beginDate", beginDt));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? paraValue = conditions["endDate"].ToObject<DateTime?>();
                // Fallback used when the conversion yields null, so that @endDate still receives a
                // value.
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (paraValue.HasValue)
                {
                    // An end day of today or later is replaced by time when time is given, so the
                    // range stops at that moment. Any other day D, including today when time is
                    // absent, is stretched to D 23:59:59 so the whole day counts.
                    if (DateTime.Compare(paraValue.Value, DateTime.Now.Date) >= 0
                        && time.HasValue)
                    {
                        endDt = time.Value;
                    }
                    else
                    {
                        endDt = paraValue.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endDt));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed value plus % turns the matching LIKE in GetSqlString into a prefix
                // match.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // The list is empty when no condition is set; the query then has no placeholders,
            // because the fixed card-holder test needs none.
            return parameters;
        }
    }
}
