/*
 * Builds the SQL for the monthly stock-movement report, grouped per branch and per four-character
 * item class prefix, and the SUM list for its totals. GetSqlString fills the single {0}
 * placeholder of a fixed SELECT with a WHERE clause built in this order: join predicates, optional
 * filters, branch data-permission rules, then product-permission rules. Any rule that finds no
 * grant appends 1=2, and the query then returns no rows. GetSumSqlString is written against the
 * column aliases that GetSqlString produces, so the two must keep the same names.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 月进销存中类汇总报表
    /// </summary>
    public partial class RptMonthJXCMidClassAnalysisAppService : BaseReportAppService<RptMonthJXCAnalysisDTO>
    {
        /// <summary>
        /// Filter values from conditions are only checked for presence here and are referred to by
        /// parameter name. The grant branch string and the data-right value are inserted directly
        /// as SQL text, so they must already be a valid literal or a comma-separated list of
        /// literals.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Opening columns count only items with item_stock='1'; other items add 0. nottax_amt
            // divides settle_amt by 1 plus purchase_tax, e.g. 113 with tax 0.13 gives 100.
            // diff_cost_amt is init+pi+mi+cost_change+oo_cost−avg_cost−mo_cost−settle, e.g.
            // 100+50+0+0+0−30−0−120 = 0. In that expression a NULL in any amount not wrapped in
            // isnull makes the row's term NULL, and SUM skips it.
            string sql = @" SELECT a.branch_no,
                                 t_bd_branch_info.branch_clsno as branch_clsno,
                                 ( select top 1 branch_clsname from t_bd_branch_area where t_bd_branch_info.branch_clsno = t_bd_branch_area.branch_clsno) 
                                 as branch_clsname, 
                                 
			                   left(b.item_clsno,4) as  item_clsno,
			                    item_clsname = (select item_clsname from t_bd_item_cls where t_bd_item_cls.item_clsno = left(b.item_clsno,4)),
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
                                 isnull( sum( settle_amt/(1+isnull(b.purchase_tax,0))),0 ) as nottax_amt,
			                     isnull(sum (a.pos_price ),0) as pos_price,
			                     isnull(sum (a.mo_qty),0) as mo_qty,   
                                 isnull(sum (a.mo_amt),0) as mo_amt, 
			                     isnull(sum (a.pos_qty),0) as pos_qty,
                                 isnull(sum (a.pos_amt),0) as pos_amt,
                                 isnull(sum (cost_change_amt),0) as cost_change_amt,
                                 isnull(SUM(isnull(a.oo_cost_amt,0)),0) as oo_cost_amt,
                                 isnull(SUM(isnull(a.mo_cost_amt,0)),0) as mo_cost_amt,
                                 isnull(SUM(isnull(a.mi_qty,0) * isnull(a.cost_price,0)),0) as mi_cost_amt,
                                 isnull(SUM((a.init_amt + a.pi_amt + a.mi_amt + a.cost_change_amt + isnull(a.oo_cost_amt,0) - a.avg_cost_amt  - isnull(a.mo_cost_amt,0) ) - a.settle_amt ),0) as diff_cost_amt, 
                                 isnull(sum (cost_change_amt),0) as adj_amt, 
                                  isnull(sum (a.settle_amt- (a.init_amt+a.pi_amt - a.avg_cost_amt +a.mi_amt - a.mo_amt + a.oo_amt)),0) as compute_settle_amt
                 FROM t_da_jxc_month a,
                t_bd_item_info b,
                t_bd_item_brand c,
                t_bd_branch_info
          {0}
 GROUP BY a.branch_no,branch_name, left(b.item_clsno,4) ,branch_clsno";

            // Every fragment starts with " AND", so any number of them can follow the WHERE 1=1
            // prefix in any order.
            var whereBuilder = new StringBuilder();

            // The FROM list uses comma joins, so these predicates match item, branch and brand
            // rows to each monthly row instead of producing a cross product.
            whereBuilder.Append(" AND b.item_no = a.item_no");
            // Keeping only class codes of at least four characters makes left(b.item_clsno,4) a
            // full prefix; e.g. class 010203 is reported under 0102.
            whereBuilder.Append(" AND len(b.item_clsno) >= 4");
            whereBuilder.Append(" AND t_bd_branch_info.branch_no =a.branch_no ");
            whereBuilder.Append(" AND c.item_brand=b.item_brand");
            whereBuilder.Append(" AND b.combine_sta<>'1'");

            // When noItemStock is true, items without item_stock='1' are removed entirely, not
            // just zeroed in the opening columns.
            if (conditions.ContainsKey("noItemStock") && conditions["noItemStock"].ToObject<bool>())
            {
                whereBuilder.Append(" AND b.item_stock='1'");
            }
            // A filter is added only when its key exists and its trimmed value is non-empty; a
            // null token passes through ?. and counts as empty.
            if (conditions.ContainsKey("month") && !string.IsNullOrEmpty(conditions["month"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND a.oper_date = @month");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND a.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND a.item_no like @item_no ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND b.main_supcust LIKE @sup_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND isnull(t_bd_branch_info.branch_clsno, '') like @branch_area ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>()?.Trim()))
            {
                whereBuilder.Append(" AND isnull(c.item_brand, '') like @item_brand ");
            }

            #region 数据权限

            string currentBranchGrant = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" skips all branch rules. Every other operator falls into exactly one
            // of the three branches below, and in each an empty grant gives 1=2.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")       //非总店
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        // A header branch sees rows whose four-character branch prefix has the
                        // grant as branch_header, or is the grant itself with trade_type '1'. Any
                        // other branch must match the grant on the full branch number.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereBuilder.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", currentBranchGrant);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND a.branch_no={0}", currentBranchGrant);
                        }
                    }
                    else
                    {
                        whereBuilder.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)     //总店区域经理
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        // Area managers see only granted branches, minus those whose
                        // four-character prefix is a trade_type '1' branch.
                        whereBuilder.AppendFormat(" AND a.branch_no IN({0})", currentBranchGrant);
                        whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
                else if (currentBranchNo == "0000")                      //总店其他角色
                {
                    if (!string.IsNullOrEmpty(currentBranchGrant))
                    {
                        // Here the grant must only be non-empty. It excludes rows whose prefix is
                        // a branch with a header other than '0000' or with trade_type '1'.
                        whereBuilder.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                        whereBuilder.Append(" AND 1=2");
                }
            }

            #endregion

            #region 商品经营权

            DataRightType dtype;
            string dvalue;
            // Product rights apply only when UsePriceDataAuthorization is true. A failed
            // CheckDataGrant then adds 1=2, Brand and Class rights filter by dvalue, and any other
            // right type adds nothing.
            bool noPriceAuthRights = UsePriceDataAuthorization();
            bool canPassRights = CheckDataGrant(currentOperId, out dtype, out dvalue);

            if (noPriceAuthRights)
            {
                if (canPassRights)
                {
                    if (dtype == DataRightType.Brand)
                    {
                        //品牌权限分配时只用2位还是真正的6位
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting "1", the whole item_brand is matched. Otherwise the
                        // first two or first one characters are matched, so a dvalue of '01','2'
                        // admits brands starting with 01 or with 2.
                        if (brand_one_level_6bit == "1")
                        {
                            whereBuilder.AppendFormat(" AND (b.item_brand IN({0})) ", dvalue);
                        }
                        else
                        {
                            whereBuilder.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", dvalue);
                        }
                    }
                    else if (dtype == DataRightType.Class)
                    {
                        whereBuilder.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", dvalue);
                    }
                }
                else
                {
                    whereBuilder.Append(" AND 1=2");
                }
            }

            #endregion

            // The join predicates are always appended, so the builder is never empty here and the
            // WHERE clause is always produced.
            string condiiton = whereBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereBuilder.ToString()) : "";

            var sqlString = string.Format(sql, condiiton);
            return sqlString;
        }

        /// <summary>
        /// Sums each additive alias from GetSqlString. cost_price, pos_price, adj_amt,
        /// compute_settle_amt and the text columns are left out.
        /// </summary>
        protected override string GetSumSqlString()
        {
            string sumSql = @"SUM(init_qty) AS init_qty,SUM(init_amt) AS init_amt,SUM(init_amt2) AS init_amt2,SUM(pi_qty) AS pi_qty,
SUM(pi_amt) AS pi_amt,SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(pos_qty) AS pos_qty,SUM(pos_amt) AS pos_amt,
SUM(avg_cost_amt) AS avg_cost_amt,SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,SUM(settle_qty) AS settle_qty,SUM(settle_amt) AS settle_amt,SUM(settle_amt2) AS settle_amt2,
SUM(cost_change_amt) AS cost_change_amt,SUM(avg_profit_amt) AS avg_profit_amt,SUM(nottax_amt) AS nottax_amt,
SUM(mo_cost_amt) AS mo_cost_amt,SUM(mi_cost_amt) AS mi_cost_amt,SUM(oo_cost_amt) AS oo_cost_amt,SUM(diff_cost_amt) AS diff_cost_amt";
            return sumSql;
        }

    }
}
