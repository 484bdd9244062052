/*
 * Builds the SQL text and its bound parameters for a monthly stock-movement report with one row
 * per branch and per two-character item class prefix. GetSqlString puts a WHERE clause into a
 * fixed SELECT template. That clause is built from the request conditions, the operator's branch
 * scope and the data-grant check. GetParams supplies values for the @-placeholders GetSqlString
 * writes. Both methods test the same condition keys with the same non-blank check, so every
 * placeholder in the SQL has exactly one parameter; changing the test in one method but not the
 * other leaves a placeholder unbound or a parameter unused.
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
    public partial class RptMonthJXCBigClassAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {
        /// <summary>
        /// Returns the finished query text. Only user-entered filters use @-placeholders; branch
        /// scope and data-grant values are written straight into the text with AppendFormat.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the whole WHERE clause. The FROM list uses comma joins, so the join
            // predicates must come from sb. Opening stock columns count only items with
            // item_stock='1'. diff_cost_amt example: init 100 + pi 50 + mi 0 + change 0 + oo_cost
            // 0 - avg_cost 30 - mo_cost 0 - settle 110 = 10. nottax_amt strips purchase tax, e.g.
            // 113/(1+0.13) = 100. Classes 0101 and 0102 both group under prefix 01, and
            // item_clsname is looked up by that prefix.
            string sqlTemplate = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,2) as  item_clsno,
			                   item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,2)),
                                 branch_name=(select top 1 t_bd_branch_info.branch_name from t_bd_branch_info where t_bd_branch_info.branch_no=a.branch_no),
                                  sum(a.cost_price) as cost_price ,
			                     --isnull(sum( init_qty),0) as init_qty ,
			                     --isnull(sum(init_amt),0) as init_amt,
                                 --isnull(sum(init_amt2),0) as init_amt2,
                                 sum((case when b.item_stock='1' then isnull(init_qty,0) else 0 end )) as init_qty,
			                     sum((case when b.item_stock='1' then isnull(init_amt,0) else 0 end )) as init_amt,
                                 sum((case when b.item_stock='1' then isnull(init_amt2,0) else 0 end )) as init_amt2,
	                             isnull(sum(a.pi_qty ),0) as pi_qty,
                                 isnull(sum(a.pi_amt) ,0) as pi_amt,
	                              isnull(sum(a.so_qty),0) as so_qty,
                                 isnull(sum(a.so_amt),0) as so_amt,
                                 isnull(sum (a.mi_qty),0) as mi_qty,   
                                 isnull(sum (a.mi_amt),0) as mi_amt, 
                                 isnull(sum (a.oo_qty),0) as oo_qty,   
                                isnull(sum ( a.oo_amt),0) as oo_amt, 
                                isnull(sum ( a.avg_cost_amt),0) as avg_cost_amt,   
                                 isnull(sum (a.avg_profit_amt),0) as avg_profit_amt, 
                                 isnull(sum (settle_qty),0) as settle_qty,  
			                     isnull(sum (settle_amt),0) as settle_amt,  
 			                     isnull(sum (settle_amt2),0) as settle_amt2,
                                 isnull( sum(settle_amt/(1+isnull(b.purchase_tax,0))),0 ) as nottax_amt,     
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)) ,0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)) ,0)  as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)) ,0)  as mi_cost_amt,
                                 isnull(SUM((a.init_amt + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - a.settle_amt ) ,0)  as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                 isnull(sum (a.settle_amt- (a.init_amt+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                 FROM t_da_jxc_month a,
                t_bd_item_info b,
                t_bd_item_brand c,
                t_bd_branch_info
          {0}
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,2) ,branch_clsno";
            // These three predicates link the four FROM tables; dropping any of them turns the
            // comma join into a cross product and multiplies every sum.
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND b.item_no = a.item_no");
            sb.Append(" AND t_bd_branch_info.branch_no =a.branch_no ");
            sb.Append(" AND c.item_brand=b.item_brand");

            // Rows for items whose combine_sta is '1' are left out of every figure.
            sb.Append(" AND b.combine_sta<>'1'");

            // When noItemStock is true, only items with item_stock='1' are kept. This affects
            // every column, not just the opening stock ones that already test item_stock.
            if (conditions.ContainsKey("noItemStock") && conditions["noItemStock"].ToObject<bool>())
            {
                sb.Append(" AND b.item_stock='1'");
            }
            // The month filter is an exact equality, so its parameter gets no wildcard.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.oper_date = @month");
            }
            // The other text filters are prefix matches, because GetParams appends %; for example,
            // branch_no "01" matches "0101".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.main_supcust LIKE @sup_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                sb.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }
            // branchNo is used as one value in the header and single-branch filters and as an IN
            // list in the area-login case.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            // An operator id of "1001" skips this whole branch-scope block, so only the request
            // filters limit which branches appear.
            if (currentOperId != "1001")
            {
                // If the grant lookup returns nothing, appending 1=2 keeps the SQL valid but
                // returns no rows.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        if (IsBranchHeader(currentBranchNo))
                        {
                            // The first four characters of a.branch_no are compared with branches
                            // whose branch_header is branchNo, or with the trade_type '1' branch
                            // that has that number. For example, branch "000101" is tested as
                            // "0001".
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
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNo))
                    {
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
                    // Here branchNo is only checked for emptiness. The filter keeps prefixes whose
                    // branch is not under another header and is not trade_type '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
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
            // The data-grant filter applies only when UsePriceDataAuthorization is true. In that
            // case an operator for whom CheckDataGrant fails gets no rows.
            bool configValue = this.UsePriceDataAuthorization();
            bool checkValue = base.CheckDataGrant(currentOperId, out type, out values);
            string datacode;
            if (configValue)
            {
                if (checkValue)
                {
                    if (type == DataRightType.品牌)
                    {
                        // With setting "1", brands must appear in values exactly. Otherwise a
                        // brand matches if its first one or two characters appear in values; for
                        // example, "AB12" matches a list containing "AB" or "A".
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
                    else if (type == DataRightType.类别)
                    {
                        // A class grant uses the same one- or two-character prefix rule on
                        // item_clsno.
                        sb.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", values);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }
            // sb always holds the join predicates at this point. "WHERE 1=1" lets every appended
            // fragment start with AND.
            string conditionSql = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sqlTemplate, conditionSql);
            return sql;
        }

        /// <summary>
        /// Builds one SqlParameter for each placeholder GetSqlString emitted, using the same keys
        /// and the same trimmed, non-blank test.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                // Trimmed month value, bound as is for the equality test.
                ls.Add(new SqlParameter("@month", conditions["month"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trailing % turns the LIKE into a prefix match on the trimmed input.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                ls.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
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
