/*
 * Builds the SQL text and parameters for the monthly stock-movement report with one row per branch
 * and brand, joining t_da_jxc_month to item, brand and branch rows. GetSqlString fills the
 * template's {0} with a WHERE clause from request filters (month, branch, brand, branch area), the
 * operator's branch scope and the brand data grant. GetParams binds the @-placeholders under the
 * same key tests. Keys such as item_no or item_clsno are not read here. A category-type grant adds
 * no filter in this report.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptMonthJXCBrandAnalysisAppService : BaseReportAppService<RptMonthJXCBrandAnalysisDTO>
    {
        /// <summary>
        /// The branch-scope and grant values are written into the SQL text. Only the request
        /// filters are bound as parameters.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Unlike the class report, sums here have no outer isnull, so a group whose values are
            // all NULL yields NULL rather than 0. cost_price, pos_price and sale_price are sums of
            // per-row prices, not averages; for example, three rows priced 2, 3 and 5 show 10.
            // Opening stock counts only items with item_stock='1'.
            string sqlTemplate = @"SELECT a.branch_no,   
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                                 c.item_brand as brand,
                                 c.item_brandname as brandname,
                                 SUM(a.cost_price) as cost_price, 
			                     --SUM(isnull(init_qty,0)) as init_qty,
			                     --SUM(isnull(init_amt,0)) as init_amt,
                                 --SUM(isnull(init_amt2,0)) as init_amt2,
                                 sum((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty,
			                     sum((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 sum((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             SUM(a.pi_qty ) as pi_qty,
                                 SUM(a.pi_amt ) as pi_amt,
	                             SUM(a.so_qty) as so_qty,
                                 SUM(a.so_amt) as so_amt,
                                 SUM(a.mi_qty) as mi_qty,   
                                 SUM(a.mi_amt) as mi_amt, 
                                 SUM(a.oo_qty) as oo_qty,   
                                 SUM(a.oo_amt) as oo_amt, 
                                 SUM(a.avg_cost_amt) as avg_cost_amt,   
                                 SUM(a.avg_profit_amt) as avg_profit_amt, 
                                 SUM(settle_qty) as settle_qty,  
			                     SUM(settle_amt) as settle_amt,  
 			                     SUM(settle_amt2) as settle_amt2, 
                                 SUM(settle_amt/(1+isnull(b.purchase_tax,0))) as nottax_amt, 
			                     SUM(a.pos_price) as pos_price,
			                     SUM(b.sale_price) as sale_price,
			                     SUM(a.mo_qty) as mo_qty,   
                                 SUM(a.mo_amt) as mo_amt, 
			                     SUM(a.pos_qty) as pos_qty,
                                 SUM(a.pos_amt) as pos_amt,
                                 SUM(cost_change_amt) as cost_change_amt,
                                 SUM(isnull(a.oo_cost_amt,0)) as oo_cost_amt,
                                 SUM(isnull(a.mo_cost_amt,0)) as mo_cost_amt,
                                 SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) as mi_cost_amt,
                                 SUM((a.init_amt + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - a.settle_amt ) as diff_cost_amt, 
                                 adj_amt=SUM(cost_change_amt), 
                                 compute_settle_amt=SUM(a.settle_amt- (a.init_amt+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt))
                FROM t_da_jxc_month a,
                t_bd_item_info b,
                t_bd_item_brand c,
                t_bd_branch_info
                {0}
                group by a.branch_no,branch_name,branch_clsno,c.item_brand,c.item_brandname";
            // These predicates turn the comma-joined FROM list into real joins; without them every
            // total is multiplied by the other tables' row counts.
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND a.item_no = b.item_no");
            sb.Append(" AND a.branch_no = t_bd_branch_info.branch_no");
            sb.Append(" AND b.item_brand=c.item_brand");
            sb.Append(" AND b.combine_sta<>'1'");
            // noItemStock=true limits every column to items with item_stock='1'.
            if (conditions.ContainsKey("noItemStock") && conditions["noItemStock"].ToObject<bool>())
            {
                sb.Append(" AND b.item_stock='1'");
            }
            // Month is matched exactly. Branch, brand and area use LIKE with a % that GetParams
            // appends.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date = @month");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            // branchNo is placed into the SQL as a single value, or as an IN list when an area
            // login is under "0000".
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // Operator "1001" gets no branch restriction from this block.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // Compares the four-character branch prefix with branches under header
                            // branchNo, or with the trade_type '1' branch of that number.
                            var s = " AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )";

                            sb.AppendFormat(s, branchNo);
                        }
                        else
                        {
                            sb.AppendFormat(" AND a.branch_no={0}", branchNo);
                        }
                    }
                    else
                    {
                        // 1=2 returns no rows while keeping the SQL valid.
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // The granted list restricts rows; then prefixes belonging to trade_type
                        // '1' branches are removed.
                        sb.AppendFormat(" AND a.branch_no IN({0})", branchNo);
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // branchNo is checked only for emptiness. Its content is not used in this
                        // filter.
                        sb.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
            }
            DataRightType type;
            string values;
            bool configValue = this.UsePriceDataAuthorization();
            bool checkValue = base.CheckDataGrant(currentOperId, out type, out values);
            string datacode;
            // The grant filter runs only when UsePriceDataAuthorization is true. If CheckDataGrant
            // then fails, no rows are returned. Only the DataRightType.品牌 type narrows rows here.
            if (configValue)
            {
                if (checkValue)
                {
                    if (type == DataRightType.品牌)
                    {
                        // Setting "1" requires exact brand codes. Otherwise the first one or two
                        // characters of the brand must appear in values.
                        datacode = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (datacode == "1")
                        {
                            sb.AppendFormat(" AND (b.item_brand IN({0})) ", values);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", values);
                        }

                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            // sb is never empty here because of the join predicates. "1=1" lets each fragment
            // begin with AND.
            string conditionSql = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlTemplate, conditionSql);
            return sql;
        }

        /// <summary>
        /// Mirrors the four key tests in GetSqlString so each placeholder gets exactly one
        /// parameter.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                // No wildcard is added, since month uses equality.
                ls.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The % suffix makes a prefix match; "01" matches every branch starting with 01.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                ls.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            return ls;
        }


    }
}
