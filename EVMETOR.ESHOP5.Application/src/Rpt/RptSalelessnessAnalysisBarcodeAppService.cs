/*
 * Builds a sell-through report for each branch, item and barcode. GetParams turns the JSON filter
 * conditions into SQL parameters, and GetSqlString returns a query whose placeholders use those
 * names, so both must test each key alike. Movement comes from the barcode-level daily summary,
 * with ri quantities and amounts subtracted. Stock comes from barcode stock rolled up to
 * four-character branch codes. Size and colour names are reached through the barcode record, and
 * GetSumSqlString and GetDefaultSort give totals and ordering.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Text;
using System.Data.SqlClient;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptSalelessnessAnalysisBarcodeAppService : BaseReportAppService<RptSalelessnessAnalysisBarcodeDTO>
    {
        /// <summary>
        /// Both date parameters are always present, with wide defaults when a bound is missing,
        /// blank or unparsable. Each optional filter is added only when its key holds non-blank
        /// text, the same test GetSqlString uses before referencing it.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time=null)
        {
            List<SqlParameter> lstParms = new List<SqlParameter>();

            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate =new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? datetemp = conditions["beginDate"].ToObject<DateTime?>();
                if (datetemp.HasValue)
                {
                    beginDate = datetemp.Value;
                }
            }
            lstParms.Add(new SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? datetemp = conditions["endDate"].ToObject<DateTime?>();
                if (datetemp.HasValue)
                {
                    // An end date of today or later becomes the caller's time when one is passed.
                    // Otherwise the end is 23:59:59 of the given day.
                    if(DateTime.Compare(datetemp.Value, DateTime.Now.Date)>=0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = datetemp.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                    
                }
            }
            // The query keeps only the first ten characters (yyyy-MM-dd) of this text via
            // CONVERT(CHAR(10), ..., 121).
            lstParms.Add(new SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }


            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }


            // Barcode, size and colour get a trailing % for prefix LIKE matching. Barcode is
            // matched inside the subquery, while size and colour are matched on the outer level.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("year_no")&&!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                lstParms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            if(conditions.ContainsKey("season_id")&&!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // No % here, because season is compared with =.
                lstParms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return lstParms;
        }

        /// <summary>
        /// The {1} slot sits inside the grouped subquery (aliases m and info). The {0} slot follows
        /// the outer joins (aliases a, bi, s and c). currentBranchTradeType is unused.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions,string currentOperId, string currentBranchNo, string currentBranchTradeType,bool isAreaLogin,string currentAreaNo)
        {
            // Sales subtract ri: pos_qty 5, pos_ret_qty 1, pos_send_qty 0, so_qty 2 and ri_qty 1
            // give sale_qnty 5. ri_amt reduces sale_money and the profit and cost built from it in
            // the same way. Stock is matched on branch prefix and barcode alone, and MAX takes it
            // once because it repeats on each daily row. Stock cost is stock quantity times the
            // branch price row's cost_price, so without a t_pc_branch_price row it is null and
            // shows 0. Item info is left-joined, so a row without an item record stays, with null
            // names.
            string sqlString = @"
SELECT a.branch_no,bi.branch_name,a.item_no,iff.item_name,iff.item_brand,ib.item_brandname,a.pi_qty,a.pi_amt,a.pi_amt_notax,
	ISNULL(a.sale_qnty,0) AS sale_qnty,
	ISNULL(a.sale_money,0) AS sale_money,
	ISNULL(a.sale_profit,0) AS sale_profit,
	ISNULL(a.tot_sale_cost,0) AS tot_sale_cost,
	ISNULL(a.stock_qty,0) AS stock_qty,
	ISNULL(a.cost_amt,0) AS stock_cost,
	ISNULL(a.stock_sale_amt,0) AS stock_sale_amt,
	ISNULL(bl.price,iff.price) AS price,ISNULL(bl.sale_price,iff.sale_price)AS sale_price,
	bi.branch_clsno,
	ba.branch_clsname,
iff.main_supcust,si.sup_name,
s.size_name,c.color_name,a.item_barcode,iff.item_clsno,ic.item_clsname,
	CASE WHEN ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)=0 THEN 0.0 ELSE ISNULL(a.sale_qnty,0)/(ISNULL(a.sale_qnty,0)+ISNULL(a.stock_qty,0)) END AS qty_less_percent,
	CASE WHEN (ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0))=0 THEN 0.0 ELSE ISNULL(a.sale_money,0)/(ISNULL(a.sale_money,0)+ISNULL(a.stock_sale_amt,0)) END AS amt_less_percent,
	CASE WHEN ISNULL(a.sale_qnty,0)=0 THEN 0.0 ELSE ISNULL(a.stock_qty,0)/ISNULL(a.sale_qnty,0) END AS qty_stock_percent,
	CASE WHEN ISNULL(a.sale_money,0)=0 THEN 0.0 ELSE ISNULL(a.stock_sale_amt,0)/ISNULL(a.sale_money,0) END AS amt_stock_percent
FROM (
	SELECT m.branch_no,m.item_no,m.item_barcode,
        SUM(pi_qty) AS pi_qty,
        SUM(pi_amt) AS pi_amt,
        SUM(pi_amt/(1+info.purchase_tax)) AS pi_amt_notax,
		SUM(pos_qty - pos_ret_qty + pos_send_qty+so_qty-ri_qty) AS sale_qnty,
		SUM(pos_amt - pos_ret_amt+so_amt-ri_amt) AS sale_money,
		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN pos_amt - pos_ret_amt+so_amt-ri_amt - (pos_qty - pos_ret_qty + pos_send_qty+so_qty-ri_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt-ri_amt)*info.sup_rate END) AS sale_profit,
		SUM(CASE ISNULL(m.item_sup_flag,'A') WHEN 'A' THEN (pos_qty - pos_ret_qty + pos_send_qty+so_qty-ri_qty) * m.cost_price ELSE (pos_amt - pos_ret_amt+so_amt-ri_amt)*(1-info.sup_rate) END) AS tot_sale_cost,
	    MAX(stock.stock_qty) AS stock_qty,MAX(stock.stock_qty*bl.cost_price) AS cost_amt,MAX(stock.stock_qty*ISNULL(bl.sale_price,info.sale_price)) as stock_sale_amt
	FROM t_da_jxc_daysum_barcode m
	left join (select sum(stock_qty) as stock_qty,LEFT(stock.branch_no,4) as branch_no,stock.item_barcode from t_im_barcode_stock stock group by LEFT(stock.branch_no,4),stock.item_barcode)as stock   on m.branch_no=stock.branch_no  and m.item_barcode=stock.item_barcode
	left join t_bd_item_info info on m.item_no=info.item_no
	LEFT JOIN t_pc_branch_price bl ON bl.branch_no=m.branch_no AND bl.item_no = info.item_no
	WHERE (pos_qty <> 0 OR pos_ret_qty <> 0 OR pos_send_qty <> 0 OR pi_qty<>0 OR so_qty<>0  OR ri_qty<>0) AND m.oper_date BETWEEN CONVERT(CHAR(10),@beginDate,121) AND CONVERT(CHAR(10),@endDate,121)
    {1}
	GROUP BY m.branch_no,m.item_no,m.item_barcode
) a 
INNER JOIN t_bd_branch_info bi ON a.branch_no = bi.branch_no  AND LEN(bi.branch_no)=4
LEFT JOIN t_bd_item_info iff ON iff.item_no = a.item_no 
left join t_bd_branch_area ba on ba.branch_clsno = bi.branch_clsno
LEFT JOIN t_pc_branch_price bl ON bl.branch_no=bi.branch_no AND bl.item_no = iff.item_no
LEFT JOIN t_bd_item_cls ic ON ic.item_clsno = iff.item_clsno
LEFT JOIN t_bd_item_brand ib ON ib.item_brand = iff.item_brand
left JOIN t_bd_item_barcode barcode on barcode.item_barcode=a.item_barcode and barcode.item_no=a.item_no
left join t_bd_size_code s on barcode.size_id=s.size_id
left join t_bd_color_code c on barcode.color_id=c.color_id
LEFT JOIN t_bd_supcust_info si ON si.supcust_no=iff.main_supcust
 {0}";

            // sbWhere0 starts with WHERE 1=1 so each fragment can open with AND. sbWhere1 has no
            // WHERE because the inner query already has one.
            StringBuilder sbWhere0 = new StringBuilder();
            StringBuilder sbWhere1 = new StringBuilder();
            sbWhere0.Append(" WHERE 1=1 ");
            //报表输入条件
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The branch is filtered on both levels; the inner copy drops daily rows before
                // grouping.
                sbWhere0.Append(" AND bi.branch_no LIKE @branch_no ");
                sbWhere1.Append(" AND m.branch_no LIKE @branch_no ");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_no LIKE @item_no ");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_brand LIKE @item_brand ");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.item_clsno LIKE @item_clsno ");
            }

            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                // Branch area is matched on the outer level, where bi is joined.
                sbWhere0.Append(" AND bi.branch_clsno LIKE @branch_area ");
            }
            
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND info.main_supcust LIKE @supcust_no ");
            }
          


            // Matching m.item_barcode inside the subquery drops daily rows before they are summed.
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND m.item_barcode LIKE @item_barcode ");
            }

            // Size and colour are filtered on the outer level because s and c are joined only
            // there. Those joins are LEFT JOINs, so this filter also drops rows whose barcode has
            // no size or colour record.
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                sbWhere0.Append(" AND s.size_id LIKE @size_id ");
            }

            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                sbWhere0.Append(" AND c.color_id LIKE @color_id ");
            }

            if(conditions.ContainsKey("year_no")&&!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND  (info.year_no like @year_no)");
            }
            if(conditions.ContainsKey("season_id")&&!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                sbWhere1.Append(" AND  (info.season_no = @season_id)");
            }

            //权限判断
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator "1001" gets no limit. Other operators on a branch other than "0000" are
            // limited by equality to the granted branch. On "0000", the granted list applies only
            // under area login; otherwise no limit is added.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        sbWhere0.AppendFormat(" AND left(a.branch_no,4)={0}", grantBranch);
                    }
                    else
                    {
                        // With nothing granted, 1=2 makes the result empty instead of
                        // unrestricted.
                        sbWhere0.Append(" AND 1=2");
                    }

                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            sbWhere0.AppendFormat(" AND left(a.branch_no,4) IN({0})", grantBranch);
                        }
                        else
                        {
                            sbWhere0.Append(" AND 1=2");
                        }
                    }
                }
            }

            // The SQL text has no other braces, so only the two slots are filled.
            return string.Format(sqlString, sbWhere0, sbWhere1);
        }



        /// <summary>
        /// Totals use output column names, so stock_cost is the alias of cost_amt. Prices and ratio
        /// columns are not totalled.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pi_qty) AS pi_qty,
                    SUM(pi_amt) AS pi_amt,
                    SUM(sale_qnty) AS sale_qnty,
                    SUM(sale_money) AS sale_money,
                    SUM(sale_profit) AS sale_profit,
                    SUM(tot_sale_cost) AS tot_sale_cost,
                    SUM(stock_qty) AS stock_qty,
                    SUM(stock_cost) AS stock_cost,
                    SUM(stock_sale_amt) AS stock_sale_amt,
                    SUM(pi_amt_notax) AS pi_amt_notax";
        }

        /// <summary>
        /// item_barcode is not among these keys, so this key sets no order among barcodes of one
        /// item.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no, item_no";
        }
    }
}
