/*
 * Builds the query for a per-barcode daily stock movement report. GetSqlString selects each daily
 * summary row and joins item, branch, area, supplier, barcode, color, size, season and brand data,
 * plus grouped current stock and the first and last purchase entry dates. It then fills the {0}
 * placeholder with a WHERE clause built from the conditions dictionary and the GrantByClass,
 * GrantByBrand and GrantByBranch fragments. GetParams builds the values for the same condition
 * keys, so every @name added to the WHERE clause needs a matching parameter there. GetSumSqlString
 * totals the output column aliases, which match the property names of RptItemDailyVariationDTO.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptItemDailyVariationAppService : BaseReportAppService<RptItemDailyVariationDTO>
    {
        public RptItemDailyVariationAppService()
        {

        }

        /// <summary>
        /// item_no is one of the output columns of the select, so this default sort works without
        /// joining anything else.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // change_qty is the net quantity movement for the day. It adds pi, ri, di, pos_ret,
            // oo, pd and other, and subtracts so, ro, do, pos and pos_send. mi and mo are not part
            // of it. For example, pi_qty 10, pos_qty 3, pos_ret_qty 1 and all others 0 gives 8.
            // gross_profit_rate divides avg_profit_amt by net sales (so_amt - ri_amt + pos_amt -
            // pos_ret_amt) and is 0 when net sales are 0. For example, profit 30 with pos_amt 120
            // and pos_ret_amt 20 gives 30 / 100 = 0.3. The tb and td subqueries group by
            // LEFT(branch_no, 4), so their values join only to daily rows whose branch_no equals
            // that four-character prefix. stock_amt and stock_cost_amt multiply current stock by
            // that day's sale and cost price, with nulls counted as 0. td takes the first and last
            // work_date of PI sheets with approve_flag '1' and order_status other than '3'. Dates
            // are cut to the ten-character yyyy-mm-dd form of style 120, or an empty string when
            // null, to fit the string properties of the DTO.
            string sql = @"select
                             t.item_no--款号
                             ,t.branch_no--机构编号
                             ,t.item_barcode--子码编号
                             ,t.oper_date--业务发生日期
                             ,isnull(t.cost_price,0) as cost_price--当天成本价
                             ,t.pi_qty--采购数量
                             ,t.pi_amt--采购金额
                             ,t.so_amt--批发销售金额
                             ,t.so_qty--批发销售数量
                             ,t.ro_qty--采购退货数量
                             ,t.ro_amt--采购退货金额
                             ,t.ri_amt--批发退货金额
                             ,t.ri_qty--批发退货数量
                             ,t.mi_amt--调拨入库金额(加盟店)
                             ,t.mi_qty--调拨入库数量(加盟店)
                             ,t.mo_amt--调拨出库金额(加盟店)
                             ,t.mo_qty--调拨出库数量(加盟店)
                             ,t.di_amt--调拨入库金额(自营店)
                             ,t.di_qty--调拨入库数量(自营店)
                             ,t.do_amt--调拨出库金额(自营店)
                             ,t.do_qty--调拨出库数量(自营店)
                             ,t.pos_amt--零售金额
                             ,isnull(t.sale_price,0) as sale_price--零售价
                             ,t.pos_qty--零售数量
                             ,t.pos_ret_amt--零售退货金额
                             ,t.pos_ret_qty--零售退货数量
                             ,t.pos_send_qty --零售赠送数量
                             ,t.pos_send_amt --零售赠送金额
                             ,t.oo_qty --库存调整数量
                             ,t.oo_amt --库存调整金额
                             ,t.pd_amt--差异盘点金额
                             ,t.pd_qty--差异盘点数量
                             ,t.other_amt--其它金额
                             ,t.other_qty--其它数量
                             ,(t.pi_qty-t.so_qty-t.ro_qty+t.ri_qty+t.di_qty-t.do_qty-t.pos_qty+t.pos_ret_qty-t.pos_send_qty+t.oo_qty+t.pd_qty+t.other_qty) as change_qty
                             ,t.avg_cost_amt as sale_cost_amt--销售成本
                             ,t.avg_profit_amt as gross_profit
                             ,(CASE t.so_amt - t.ri_amt + t.pos_amt - t.pos_ret_amt WHEN 0 THEN 0 ELSE t.avg_profit_amt / (t.so_amt - t.ri_amt + t.pos_amt - t.pos_ret_amt) end) as gross_profit_rate
                             ,('[' + t.branch_no + ']' + b.branch_name) as branch_name--机构名称
                             ,a.branch_clsname
                             ,i.sup_name
                             ,t1.item_name
                             ,tt.item_clsname
                             ,tc.color_name
                             ,ts.size_name
                             ,sn.season_name
                             ,t1.year_no
                             ,isnull( tb.stock_qty,0) as stock_qty--当前库存
                             ,isnull( tb.stock_qty,0) * isnull( t.sale_price,0) as stock_amt--当前库存零售金额
                             ,isnull( tb.stock_qty,0) * isnull( t.cost_price,0) as stock_cost_amt--当前库存成本金额
                             ,(case when t1.newprod_tiem is null then '' else CONVERT(varchar(10), t1.newprod_tiem,120) end) as newprod_tiem
                             ,tid.item_brandname--品牌
                             ,(case when td.first_entry_date is null then '' else CONVERT(varchar(10), td.first_entry_date,120) end) as first_entry_date
                             ,(case when td.last_entry_date is null then '' else CONVERT(varchar(10), td.last_entry_date,120) end) as last_entry_date
                             from t_da_jxc_daysum_barcode t with(nolock)
                             left join t_bd_branch_info b on t.branch_no=b.branch_no
                             left join t_bd_branch_area a on b.branch_clsno=a.branch_clsno
                             left join t_bd_supcust_info i on t.main_sup=i.supcust_no
                             left join t_bd_item_info t1 on t.item_no=t1.item_no 
                             left join t_bd_item_cls tt on tt.item_clsno=t1.item_clsno

                             left join t_bd_item_barcode t2 on t.item_barcode=t2.item_barcode and t.item_no = t2.item_no
                             left join t_bd_color_code tc on tc.color_id=t2.color_id
                             left join t_bd_size_code ts on ts.size_id=t2.size_id
                             left join t_bd_season_code sn  ON sn.season_id=t1.season_no
                             left join (select left(branch_no,4) as branch_no,item_no,item_barcode,sum(isnull(stock_qty,0.00)) as stock_qty
                                          from t_im_barcode_stock with(nolock)
                                          group by left(branch_no,4),item_no,item_barcode) tb on tb.item_barcode=t.item_barcode and t.branch_no=tb.branch_no and t.item_no=tb.item_no
                             left join t_bd_item_brand tid on tid.item_brand=t1.item_brand
                             left join (SELECT LEFT(t1.branch_no, 4) as branch_no,t2.item_no,t3.item_barcode,
                                        MIN(t1.work_date) AS first_entry_date , MAX(t1.work_date) AS last_entry_date 
                                        FROM t_pm_sheet_master t1 
                                        inner JOIN dbo.t_pm_sheet_detail t2 ON t2.sheet_no = t1.sheet_no 
                                        inner join t_im_sheet_barcode_qty t3 on t1.sheet_no = t3.sheet_no and t3.item_no = t2.item_no
                                        WHERE t1.trans_no = 'PI'  
                                        AND T1.approve_flag='1' 
                                        AND T1.order_status!='3'  
                                        GROUP BY LEFT(t1.branch_no, 4),t2.item_no,t3.item_barcode)td on td.item_barcode=t.item_barcode and td.branch_no=t.branch_no and td.item_no=t.item_no
          {0}";
            // Collects " AND ..." fragments. A condition is added only when its key exists and its
            // trimmed value is not empty, the same test GetParams uses for that key.
            StringBuilder sbWhere = new StringBuilder();

            // The bound is inclusive. GetParams may move @endDate to the end of the day or to the
            // supplied time.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t.oper_date>=@beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t.oper_date<=@endDate");
            }

            // GetParams appends '%' to these values, so each LIKE here is a prefix match rather
            // than an exact match.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t.item_barcode like @item_barcode");
            }

            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND tc.color_id like @color_id");
            }

            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND ts.size_id like @size_id");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t.branch_no like @branch_no ");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t.item_no like @item_no ");
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                // Filters on the item master's supplier (t1.main_supcust), not on the t.main_sup
                // column that the supplier name is joined from.
                sbWhere.Append(" AND t1.main_supcust LIKE @sup_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND t1.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND  (t1.year_no like @year_no)");
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // This is an equality test; GetParams passes season_id without a '%' suffix.
                sbWhere.Append(" AND  (t1.season_no = @season_id)");
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // isnull turns a missing area into an empty string, so a branch with no area row
                // fails any non-empty prefix pattern instead of yielding an unknown comparison.
                sbWhere.Append(" AND isnull(a.branch_clsno, '') like @branch_area ");
            }


            // The alias arguments "t1" and "t" must match the join aliases in the SQL above;
            // renaming an alias there requires changing these calls too. Whatever these methods
            // return is appended as is, so a non-empty result alone makes the WHERE clause appear.
            string grantByClass = this.GrantByClass("t1", "item_clsno", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByClass);
            string grantByBrand = this.GrantByBrand("t1", "item_brand", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByBrand);
            string grantByBranch = this.GrantByBranch("t", "branch_no", conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            sbWhere.Append(grantByBranch);
            // "1=1" lets every fragment start with " AND". When nothing was appended, no WHERE
            // clause is written and the query covers the whole daily summary table.
            string sqlWhere = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // string.Format fills {0}; any literal brace added to the SQL text must be doubled, or
            // Format throws.
            string SQL = string.Format(sql, sqlWhere);
            return SQL;
        }

        /// <summary>
        /// 汇总字段添加
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // The names here are the output aliases of GetSqlString (sale_cost_amt, gross_profit,
            // change_qty, stock_qty), not base table columns. The rate is recomputed from the
            // summed values rather than by adding row rates. For example, rows with profit 50 on
            // sales 100 and profit 90 on sales 900 give 140 / 1000 = 0.14, not 0.5 + 0.1.
            return @"SUM(pi_qty) AS pi_qty,SUM(pi_amt) AS pi_amt,SUM(so_amt) AS so_amt,SUM(so_qty) AS so_qty,
                        SUM(ro_qty) AS ro_qty,SUM(ro_amt) AS ro_amt,SUM(ri_amt) AS ri_amt,SUM(ri_qty) AS ri_qty,SUM(mi_amt) AS mi_amt,
                        SUM(mi_qty) AS mi_qty,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,
                        SUM(di_amt) AS di_amt,SUM(di_qty) AS di_qty,SUM(do_amt) AS do_amt,SUM(do_qty) AS do_qty,SUM(pos_amt) AS pos_amt,
                        SUM(pos_qty) AS pos_qty,SUM(pos_ret_amt) AS pos_ret_amt,SUM(pos_ret_qty)  AS pos_ret_qty,
                        SUM(pos_send_qty) AS pos_send_qty,SUM(pos_send_amt) as pos_send_amt,SUM(oo_qty) AS oo_qty,SUM(oo_amt) AS oo_amt,
                        SUM(pd_amt) AS pd_amt,SUM(pd_qty) as pd_qty,sum(sale_cost_amt) as sale_cost_amt,sum(gross_profit) as gross_profit,
                        sum(stock_qty) as stock_qty,sum(change_qty) as change_qty,sum(other_qty) as other_qty, sum(other_amt) as other_amt,
                        (CASE sum(so_amt) - sum(ri_amt) + sum(pos_amt) - sum(pos_ret_amt) WHEN 0 THEN 0 ELSE sum(gross_profit) / (sum(so_amt) - sum(ri_amt) + sum(pos_amt) - sum(pos_ret_amt)) END) as gross_profit_rate";
        }


        /// <summary>
        /// Returns the parameter values matching GetSqlString. time, when present, replaces the end
        /// bound for dates that are not in the past.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ls = new System.Collections.Generic.List<SqlParameter>();
            // @beginDate and @endDate are always added, with these wide defaults when no date is
            // given, so the list always holds both date parameters.
            DateTime dtDefaultBeginDate = Convert.ToDateTime("1900-01-01 00:00:00");
            DateTime dtDefaultEndDate = Convert.ToDateTime("9999-01-01 00:00:00");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["beginDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    dtDefaultBeginDate = d.Value;
                }
            }
            ls.Add(new SqlParameter("@beginDate", dtDefaultBeginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? d = conditions["endDate"].ToObject<DateTime?>();
                if (d.HasValue)
                {
                    // If the end date is today or later and time is supplied, the cutoff becomes
                    // time itself and the requested date is dropped. Otherwise the date gets
                    // 23:59:59 added, so a past day D includes rows stamped up to D 23:59:59. The
                    // comparison uses the local clock's DateTime.Now.Date.
                    if (DateTime.Compare(d.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtDefaultEndDate = time.Value;
                    }
                    else
                    {
                        dtDefaultEndDate = d.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            ls.Add(new SqlParameter("@endDate", dtDefaultEndDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trimmed value plus '%' gives a prefix match. For example, "0101" matches
                // "0101" and "010123". Any '%' or '_' typed by the user also acts as a LIKE
                // wildcard.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No '%' is added here, because the SQL compares season_no with "=" and an added
                // '%' would make the match fail.
                ls.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return ls;
        }
    }
}
