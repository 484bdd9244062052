/*
 * Builds the SQL for a supplier sales-ranking report from daily item sales rows, and then adds
 * each supplier's share of the report totals. GetSqlString builds one filter string from the
 * request conditions and from the operator's branch, supplier-visibility and brand or class
 * grants, and puts it into two SQL templates. When the branch trade type is "1", the two results
 * are unioned and regrouped. GetParams supplies the parameters that the filter text names, under
 * the same conditions. DtbHanddler runs on the loaded rows and divides each one by totals from
 * QuerySum.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using EVMETOR.ESHOP5.Common;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Report service whose rows are RptSupplierSaleRankingSumDTO, with one row per supplier and
    /// sale way.
    /// </summary>
    public class RptSupplierSaleRankingSumAppService : BaseReportAppService<RptSupplierSaleRankingSumDTO>
    {
        /// <summary>
        /// Returns SQL text with the filter placed at {0}. For trade types other than "1", only the
        /// first template is used, with the supplier taken from the item.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
           string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = "")
        {
            StringBuilder sb = new StringBuilder();
            // Attributes each sale to the item's main_supcust. sale_qty is so_qty + pos_qty -
            // pos_ret_qty + pos_send_qty, while sale_amt has no send term. avg_rate is profit
            // divided by amount, or 0 when the amount is 0; for example so 100 + pos 50 - returns
            // 30 gives 120, and a profit of 24 gives 0.2. oper_date is cut to a yyyy-mm-dd string,
            // which is compared against the datetime parameters.
            sb.Append(@"SELECT B.main_supcust,D.sup_name,D.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=D.sale_way) AS sale_wayname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as sale_amt,
                             ISNULL(SUM(avg_cost_amt), 0) AS avg_cost_amt ,  
                              --ISNULL(SUM(( A.so_amt + pos_amt - pos_ret_amt ) -ISNULL(A.cost_price, 0) *( ISNULL(A.so_qty, 0) + ISNULL(pos_qty, 0)- ISNULL(pos_ret_qty, 0) + ISNULL(pos_send_qty, 0))), 0) AS avg_profitamt ,
                             isnull(sum(A.avg_profit_amt),0) as avg_profitamt,
                            case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0) / ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0) end as avg_rate
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B on   A.item_no = B.item_no
                        inner join t_bd_supcust_info  D on   B.main_supcust = D.supcust_no  and D.supcust_flag='S'
                        left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between @beginDate and @endDate ) {0} and 
                        (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                        GROUP BY B.main_supcust,D.sup_name,D.sale_way ");
            StringBuilder sb1 = new StringBuilder();
            // Same columns as the first template, but the supplier comes from the branch price row
            // for the item and the first four characters of the branch number. Because that join
            // is inner, only items with such a price row appear here.
            sb1.Append(@" SELECT P.supcust_no AS main_supcust,D.sup_name,D.sale_way,(select code_name from t_bd_base_code where type_no='SW' and code_id=D.sale_way) AS sale_wayname,
                              isnull(sum(isnull(A.so_qty,0) + isnull(pos_qty,0) - isnull(pos_ret_qty,0) + isnull(pos_send_qty,0)),0)  as sale_qty,
                             isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)  as sale_amt,
                             ISNULL(SUM(avg_cost_amt), 0) AS avg_cost_amt ,  
                             isnull(sum(A.avg_profit_amt),0) as avg_profitamt,
                            case when isnull(sum(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0) ),0)=0 then 0 ELSE isnull(sum(A.avg_profit_amt),0) / ISNULL(SUM(isnull(A.so_amt,0) + isnull(pos_amt,0) - isnull(pos_ret_amt,0)),0) end as avg_rate
                        FROM t_da_jxc_daysum A 
	                    left join t_bd_item_info  B on   A.item_no = B.item_no 
	                    join t_pc_branch_price P on b.item_no=p.item_no and p.branch_no = left(A.branch_no,4)
                       inner join t_bd_supcust_info  D on   p.supcust_no = D.supcust_no  and D.supcust_flag='S'
                        left join t_bd_branch_info C on left(A.branch_no,4) = C.branch_no 
                        WHERE (CONVERT(varchar(10),A.oper_date,20) between  @beginDate and @endDate)  {0} and
                        (isnull(A.pos_qty,0) <> 0 or isnull(A.so_amt,0)<>0 or isnull(A.pos_amt,0)<>0 or isnull(A.pos_ret_qty,0)<>0 or isnull(A.so_qty,0)<>0 or isnull(A.pos_send_qty,0) <> 0)
                        GROUP BY P.supcust_no,D.sup_name,D.sale_way ");

            // Collects the AND clauses shared by both templates. It uses only the aliases A, B, C
            // and d, which both templates define.
            StringBuilder sql1 = new StringBuilder();

            // Each optional filter is added only when its key exists and is non-blank after
            // trimming. GetParams tests the same thing, so each @name here has a matching
            // parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sql1.Append(" AND A.branch_no like @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sql1.Append(" AND B.item_clsno like @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sql1.Append(" AND B.item_brand like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                sql1.Append(" AND C.branch_clsno like @branch_area ");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sql1.Append(" AND  (B.year_no like @year_no)");
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match, unlike the LIKE prefix filters above.
                sql1.Append(" AND  (B.season_no = @season_id)");
            }
            // Supplier visibility by d.branch_grant, applied to every operator id except "1001".
            if (currentOperId != "1001")
            {
                var branchService = new BranchService();
                var currentBranchInfo = branchService.GetBranchInfo(currentBranchNo);
                if (currentBranchInfo != null)
                {
                    // A branch with trade type "1" sees its own grant, plus "0000" if
                    // isSupVisible. Any other branch with a header other than "0000" starts from
                    // 1=2, so it sees nothing unless it is visible. Then it sees the header's
                    // grant, plus "0000" when the header is visible too. For example, branch 0102
                    // under 0100 with both visible yields "and ( 1=2 or d.branch_grant = '0100' or
                    // d.branch_grant = '0000' )".
                    if (currentBranchInfo.trade_type == "1" || currentBranchInfo.branch_header != "0000")
                    {
                        var headerBranchNo = currentBranchInfo.trade_type == "1" ? currentBranchInfo.branch_no : currentBranchInfo.branch_header;
                        if (currentBranchInfo.trade_type == "1")
                        {
                            sql1.AppendFormat(" and ( d.branch_grant = '{0}' ", headerBranchNo);
                            if (currentBranchInfo.isSupVisible == "1")
                            {
                                sql1.AppendFormat(" or d.branch_grant = '{0}' ", "0000");
                            }
                            sql1.Append(" )");

                        }
                        else
                        {
                            sql1.AppendFormat(" and ( 1=2 ");
                            if (currentBranchInfo.isSupVisible == "1")
                            {
                                sql1.AppendFormat(" or d.branch_grant = '{0}' ", headerBranchNo);
                                var headBranch = branchService.GetBranchInfo(headerBranchNo);
                                if (headBranch.isSupVisible == "1")
                                {
                                    sql1.AppendFormat(" or d.branch_grant = '{0}' ", "0000");
                                }
                            }
                            sql1.Append(" )");
                        }
                    }
                    else if (currentBranchInfo.isSupVisible == "1" || currentBranchNo == "0000")
                    {
                        sql1.AppendFormat(" and d.branch_grant = '{0}' ", "0000");
                    }
                    else
                    {
                        sql1.Append(" and 1=2 ");
                    }
                }
                else
                {
                    // An unknown branch gets 1=2, so the query returns no rows.
                    sql1.Append(" and 1=2 ");
                }
            }
            // The returned text goes into the SQL directly and unquoted, both as a single value
            // and inside IN(...).
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // A header branch covers every branch it heads, plus the trade-type "1"
                        // branch with the same number. Other branches match the granted branch
                        // exactly.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            sql1.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                            sql1.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                    }
                    else
                        sql1.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    // An area login at "0000" is limited to the granted list and drops all
                    // trade-type "1" branches.
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sql1.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                        sql1.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        sql1.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")
                {
                    // Here grantBranch is only checked for emptiness. The filter keeps branches
                    // headed by "0000" that are not trade type "1".
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sql1.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        sql1.Append(" AND 1=2");
                }
            }

            DataRightType dataRightType;
            string dataGrant;
            // Brand or class data rights apply only when UsePriceDataAuthorization is on. If the
            // operator then has no data grant, 1=2 empties the report.
            var isBrandOrClassGrant = UsePriceDataAuthorization();
            var isDataGrant = CheckDataGrant(currentOperId, out dataRightType, out dataGrant);
            if (isBrandOrClassGrant)
            {
                if (isDataGrant)
                {
                    if (dataRightType == DataRightType.Brand)
                    {
                        // When the system value is "1", brands must be in the grant list exactly.
                        // Otherwise a brand matches if its first two or first one characters are
                        // in the list, so "0312" matches a grant of 03.
                        var strBrand = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        if (strBrand == "1")
                        {
                            sql1.AppendFormat(" AND (B.item_brand IN({0})) ", dataGrant);
                        }
                        else
                        {
                            sql1.AppendFormat(" AND (left(B.item_brand,2) IN({0}) OR  left(B.item_brand,1) IN({0})) ", dataGrant);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)
                    {
                        // Class rights match the first two or first one characters of item_clsno
                        // against the grant list.
                        sql1.AppendFormat(" AND (left(B.item_clsno,2) IN({0}) OR left(B.item_clsno,1) IN({0})) ", dataGrant);
                    }
                }
                else
                {
                    sql1.Append(" AND 1=2");
                }
            }

            // Both templates get the same filter text in {0}. For trade type "1" the first half also
            // leaves out items with a price row for the branch, so each sale is counted once.
            string sql = string.Format(sb.ToString(), currentBranchTradeType == "1" ? sql1 + " AND NOT EXISTS(select 1 from t_pc_branch_price P where P.item_no = A.item_no and P.branch_no = left(A.branch_no,4))" : sql1.ToString(), currentBranchNo);
            // The second template gets the filter unchanged. Its inner price join already limits
            // it to priced items.
            string sql2 = string.Format(sb1.ToString(), sql1, currentBranchNo);

            // The union is regrouped because a supplier can appear in both halves. Rates are
            // recomputed from the summed columns rather than added, so halves of 20/100 and 5/50
            // give 25/150.
            if (currentBranchTradeType == "1")
            {
                sql = string.Format(@"
                    
                    select main_supcust,sup_name,sale_way,sale_wayname,sum(sale_qty) as sale_qty,sum(sale_amt)as sale_amt,
                          
                           sum(avg_cost_amt) as avg_cost_amt,
                           sum(avg_profitamt) as avg_profitamt,
                           case when sum(sale_amt)=0 then 0 else sum(avg_profitamt)/sum(sale_amt) end as avg_rate
                         FROM({0} union all {1}) tb group by main_supcust,sup_name,sale_way,sale_wayname", sql, sql2);
            }
            // Returns the union for trade type "1", or otherwise the single first-template query.
            return sql;
        }

        /// <summary>
        /// Fills qty_rate and sale_amt_rate on each row as its share of the overall totals. It does
        /// nothing when ret is null or empty, which also skips the total query.
        /// </summary>
        public override void DtbHanddler(List<RptSupplierSaleRankingSumDTO> ret, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
        string currentBranchTradeType, bool isAreaLogin = false, string currentAreaNo = "")
        {
            if (ret != null && ret.Count > 0)
            {
                // Runs the total query with the same conditions and login context, so the totals
                // cover the same filtered data as the rows. Only the first row is read.
                DataTable SumList = QuerySum(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
                // Both totals stay 0 when the sum query returns nothing, and the zero checks below
                // then set every rate to 0.
                int qty = 0;
                decimal amt = 0;
                if (SumList != null && SumList.Rows.Count > 0)
                {
                    DataRow row = SumList.Rows[0];
                    qty = row["sale_qty"].TryInt();
                    amt = row["sale_amt"].TryDec();
                }

                foreach (var item in ret)
                {
                    // A zero total gives a rate of 0 rather than a division error. For example, a
                    // sale_amt of 30 against a total of 120 gives 0.25.
                    item.qty_rate = qty == 0 ? 0 : item.sale_qty / qty;
                    item.sale_amt_rate = amt == 0 ? 0 : item.sale_amt / amt;
                }
            }
        }

        protected override string GetSumSqlString()
        {
            // Column list for the totals row. avg_rate is again derived from the summed profit and
            // amount, and is 0 when the amount sums to 0.
            string sum = "SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) as avg_rate";
            return sum;
        }


        protected override string GetDefaultSort()
        {
            // Rows are ordered by supplier code unless another sort is given.
            return "main_supcust";
        }


        /// <summary>
        /// Builds the SQL parameters for GetSqlString. The dates are always added, while the other
        /// parameters are added only under the same non-blank checks as the filter clauses.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var list = new List<SqlParameter>();
            // Defaults leave the range open when a bound is missing or does not parse to a date.
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateNull = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateNull != null)
                {
                    beginDate = beginDateNull.Value;
                }
            }
            list.Add(new SqlParameter("@beginDate", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateNull = conditions["endDate"].ToObject<DateTime?>();
                if (endDateNull != null)
                {
                    // If the end date is today or later and time is given, time becomes the upper
                    // bound. Otherwise the end is that day at 23:59:59, so the whole day is
                    // included.
                    if (DateTime.Compare(endDateNull.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDateNull.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            list.Add(new SqlParameter("@endDate", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns these into prefix matches for LIKE, so branch "01" matches
                // "0102".
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season has no wildcard, because its clause uses = rather than LIKE.
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }             
            return list;
        }
    }

}
