/*
 * Builds an arrival-rate report for approved purchase orders at barcode level, with one row per
 * order, item and barcode. Ordered and received quantities come from the per-barcode quantity
 * table and are priced at the order line's valid_price, alongside color, size, year and season
 * labels. GetSqlString joins the tables through conditions placed in the WHERE clause and adds the
 * optional filters. GetParams builds the parameters those filters refer to, GetSumSqlString totals
 * the numeric columns, and GetDefaultSort orders by item.
 */
using Quartz.Impl.AdoJobStore;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单到货率(按条码）
    /// </summary>
    public class RptArrivalRateBarcodeAppService : BasePurchaseReportAppService<RptArrivalRateBarcodeDTO>
    {

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Only season is an outer join; the other tables are comma-joined and linked by
            // conditions built below, so a line without matching barcode, color or size records is
            // dropped. bq.qty is counted as ordered and bq.qty2 as received, with nulls as 0.
            // real_rat is received over ordered and 0 when nothing was ordered, so 8 of 10 gives
            // 0.8. tax_amt and plus_amt use the ordered quantity. Labels use MAX because they are
            // not grouped.
            string sql1 = @"
                           SELECT  sm.sheet_no,a.item_no,
        item_name = dbo.fn_get_item_name(a.item_no),
		bq.item_barcode,item_picture=max(a.item_picture),
        sum(isnull(bq.qty2,0.00)) as real_qty,  
        sum(isnull(bq.qty2,0.00)*sd.valid_price) as real_amt,
        sum(isnull(bq.qty,0.00)) as order_qty,
        (case sum(isnull(bq.qty,0.00)) when 0 then 0
        else (sum(isnull(bq.qty2,0.00)))/
        sum(isnull(bq.qty,0.00))end) as real_rat,
        sum(isnull(bq.qty,0.00)*sd.valid_price) as order_amt,
        sum(isnull(bq.qty,0.00) - isnull(bq.qty2,0.00)) as unreal_qty, sum((isnull(bq.qty,0.00)-isnull(bq.qty2,0.00))*sd.valid_price) as unreal_amt,--未到货金额
        sum(isnull(bq.qty,0.00) * sd.valid_price * sd.tax / (1 + sd.tax)) as tax_amt, 
        sum(isnull(bq.qty,0.00) * (sd.sale_price - sd.valid_price)) as plus_amt,
		MAX(a.year_no) year_no,MAX(cc.color_name) color_name,MAX(sc.size_name) size_name,
        MAX(sn.season_name) season_name
FROM    t_bd_item_info a 
        LEFT JOIN t_bd_season_code sn ON sn.season_id = a.season_no,  
        t_pm_sheet_detail sd,    
        t_pm_sheet_master sm,
		t_im_sheet_barcode_qty bq,
		t_bd_item_barcode bc,
		t_bd_color_code cc,
		t_bd_size_code sc
                           
        {0}

        Group by  sm.sheet_no,a.item_no,bq.item_barcode ";


            StringBuilder sb = new StringBuilder();
            // Join conditions between master, detail and item, plus the approved-PO restriction;
            // each starts with AND because the final clause is prefixed with WHERE 1=1.
            sb.Append(@" AND ( sd.sheet_no = sm.sheet_no ) 
                             and ( a.item_no = sd.item_no )  
                             and  ( sm.trans_no = 'PO') 
                             AND  ( sm.approve_flag='1')
                            ");
            // Links each barcode quantity to its order line and to the barcode record that
            // supplies color and size ids; without these the comma joins would produce every
            // combination of rows.
            string subCondition = @" AND bq.sheet_no=sd.sheet_no AND bq.item_no=sd.item_no
		                    AND bc.item_no= bq.item_no AND bc.item_barcode=bq.item_barcode
		                    AND cc.color_id=bc.color_id AND sc.size_id=bc.size_id ";
            sb.Append(subCondition);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(@"  AND sm.work_date >= @beginDate");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(@" AND sm.work_date <= @endDate ");
            }

            //款号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The same @item_no prefix filters both the item table and the order line, which
                // are already joined on item_no.
                sb.Append(" AND a.item_no like @item_no");
                sb.Append(" AND sd.item_no LIKE @item_no");
            }


            //单号
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND sm.sheet_no LIKE @sheet_no");
            }

            //门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND sm.branch_no like @branch_no");
            }

            //条码
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                sb.Append(" AND bq.item_barcode LIKE @item_barcode");
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND  (a.year_no like @year_no)");
            }

            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is an exact match, so its parameter gets no %.
                sb.Append(" AND  (a.season_no = @season_id)");
            }

            // A missing, empty or "0" orderStop excludes orders whose order_status is 3; any other
            // value includes them.
            if (!conditions.Keys.Contains("orderStop") ||
            string.IsNullOrEmpty(conditions["orderStop"].ToObject<string>().Trim()) || conditions["orderStop"].ToObject<string>().Trim() == "0")
            {
                sb.Append(@" and sm.order_status <> 3  ");  //停用的订单不统计
            }

            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operators other than "1001" see only branches whose first four characters are in the
            // granted list; an empty list adds 1=2 and the report comes back empty.
            if (currentOperId != "1001")
            {
                if (!String.IsNullOrEmpty(grantBranch))
                {
                    sb.Append(" AND left(sm.branch_no,4) IN(" + grantBranch + ")");
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            // The builder already holds the join conditions, so a WHERE clause is always produced
            // and substituted for {0}, ahead of GROUP BY.
            string condition = sb.Length > 0 ? string.Format(@" WHERE 1=1 {0}", sb.ToString()) : "";
            string sql = string.Format(sql1, condition);
            return sql;
        }

        /// <summary>
        /// Totals the quantity and amount aliases of the grouped rows; real_rat is not summed
        /// because ratios do not add.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(real_qty) AS real_qty,SUM(real_amt) AS real_amt,SUM(plus_amt) AS plus_amt ,SUM(tax_amt) AS tax_amt,SUM(order_qty) AS order_qty,
                     SUM(order_amt) AS order_amt,SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt

                   ";
        }

        /// <summary>
        /// Each parameter is added under the same key-present-and-non-empty test that GetSqlString
        /// uses for its placeholder; text filters get the trimmed value plus % for a prefix LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> param = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                var begin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (begintime != null)
                {
                    begin = (DateTime)begintime;
                }
                param.Add(new SqlParameter("@beginDate", begin));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                var end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the upper bound. Otherwise the day is stretched to 23:59:59 so later
                    // records on the end day still match <=. If the value converts to null, the
                    // far-future fallback stays.
                    if (DateTime.Compare((DateTime)endTime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end = (DateTime)time;
                    }
                    else
                    {
                        var curDate = ((DateTime)endTime).AddHours(23).AddMinutes(59).AddSeconds(59);
                        end = (DateTime)curDate;
                    }

                }
                param.Add(new SqlParameter("@endDate", end));
            }


            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))  //款号
            {
                param.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                // year_no is matched with LIKE, so "20" plus % matches any year text starting with
                // 20.
                param.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                param.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return param;
        }

        protected override string GetDefaultSort()
        {
            // The sort column must be an alias of the row query; item_no is one.
            return "item_no";
        }

    }



}
