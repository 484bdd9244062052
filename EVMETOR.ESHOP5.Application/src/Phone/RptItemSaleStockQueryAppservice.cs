/*
 * Builds the phone report that lists, per item barcode, net retail sales quantity and amount,
 * current barcode stock and an average selling price. GetSqlString fills three placeholders in one
 * SQL template: item filters and data rights on the outer query, branch plus date filters on the
 * sales flow subquery, and branch filters alone on the stock subquery. GetParams creates the
 * matching SQL parameters under the same rule, a condition key present with a non-blank value, so
 * each optional @name in the text has a parameter. GetSumSqlString and GetDefaultSort supply the
 * totals expression and the default order.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Collections.Generic;
using System.Data;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 销售库存查询
    /// </summary>
    public class RptItemSaleStockQueryAppservice : BasePhoneReportAppService<RptItemSaleStockQueryDTO>
    {
        /// <summary>
        /// The summed names must match the sale_qty and sale_amt aliases produced by the query text
        /// in GetSqlString.
        /// </summary>
        protected override string GetSumSqlString()
        {

            return "SUM(sale_qty) as sale_qty,SUM(sale_amt) as sale_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Always holds the current time, so the HasValue check below is always true; it serves
            // as the cap for end dates that are not in the past.
            DateTime? dtServiceTime = DateTime.Now;

            List<SqlParameter> paramList = new List<SqlParameter>();
            // The begin date is passed as the trimmed string, leaving its conversion to SQL
            // Server.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            { paramList.Add(new SqlParameter("@beginDate", conditions["beginDate"].ToObject<string>().Trim())); }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {

                // If the token converts to no value, the end date stays at the first day of year
                // 9999, which sets no practical upper limit.
                DateTime? dtEndTime = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (dtEndTime.HasValue)
                {
                    // An end at or after the current moment is capped at the current time; an
                    // earlier end keeps its time, or, if it is exactly midnight, moves to 23:59:59
                    // of that day so the whole day is included.
                    if ((DateTime.Compare(dtEndTime.Value, DateTime.Now)) >= 0 && dtServiceTime.HasValue)
                        endDate = dtServiceTime.Value;
                    else
                    {
                        if (dtEndTime.Value.TimeOfDay.Ticks > 0)
                            endDate = dtEndTime.Value;
                        else
                            endDate = dtEndTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                        
                }
                paramList.Add(new SqlParameter("@endDate", endDate) { SqlDbType = SqlDbType.DateTime });
            }
            // The branch number becomes a prefix pattern, e.g. 01 becomes 01%, matched with LIKE
            // against a.branch_no.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 8 });
            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // Search text is wrapped in % on both sides so it matches anywhere in item number,
                // barcode, subno or name; size and color below stay exact matches.
                paramList.Add(new SqlParameter("@search", '%' + conditions["search"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }
            if (conditions.ContainsKey("size") && !string.IsNullOrEmpty(conditions["size"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@size", conditions["size"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            if (conditions.ContainsKey("color") && !string.IsNullOrEmpty(conditions["color"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@color", conditions["color"].ToObject<string>().Trim()) { SqlDbType = SqlDbType.VarChar, Size = 50 });
            }

            // Class and brand codes become prefix patterns, so any code starting with the given
            // value matches.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%") { SqlDbType = SqlDbType.VarChar, Size = 50 });
            return paramList;
        }


        /// <summary>
        /// Default ordering when the caller gives none.
        /// </summary>
        /// <summary>
        /// 商品条码的零售数量金额（零售流水）与条码库存；price 为平均售价（无销售时为零售价），只列有销售或库存的条码
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Sales flow nets returns: sell_way B subtracts quantity and amount, A adds amount,
            // any other way adds quantity but no amount. Price is net amount over net quantity,
            // e.g. 150 over 3 gives 50, falling back to the item sale price when net quantity is
            // 0, which also avoids division by zero. Stock is summed over branches without date
            // limits. The outer WHERE keeps only barcodes with a sales or stock row.
            string sql = @"SELECT bc.item_no, i.item_name, bc.item_barcode, bc.size_id, sc.size_name, bc.color_id, cc.color_name, i.sale_price,
        isnull(st.stock_qty,0) AS stock_qty, isnull(f.sale_qty,0) AS sale_qty, isnull(f.sale_amt,0) AS sale_amt,
        CASE isnull(f.sale_qty,0) WHEN 0 THEN i.sale_price ELSE f.sale_amt / f.sale_qty END AS price
FROM    t_bd_item_barcode bc JOIN t_bd_item_info i ON i.item_no = bc.item_no
        LEFT JOIN t_bd_color_code cc ON cc.color_id = bc.color_id LEFT JOIN t_bd_size_code sc ON sc.size_id = bc.size_id
        LEFT JOIN (SELECT a.item_no, a.item_barcode, SUM((case a.sell_way when 'B' then -a.sale_qnty else a.sale_qnty end)) AS sale_qty, SUM((case a.sell_way when 'A' then a.sale_money when 'B' then -a.sale_money else 0 end)) AS sale_amt FROM t_rm_saleflow a
                   WHERE 1=1 {1} GROUP BY a.item_no, a.item_barcode) f ON f.item_no = bc.item_no AND f.item_barcode = bc.item_barcode
        LEFT JOIN (SELECT a.item_no, a.item_barcode, SUM(a.stock_qty) AS stock_qty FROM t_im_barcode_stock a
                   WHERE 1=1 {2} GROUP BY a.item_no, a.item_barcode) st ON st.item_no = bc.item_no AND st.item_barcode = bc.item_barcode
WHERE   (f.item_no IS NOT NULL OR st.item_no IS NOT NULL) {0}";
            StringBuilder sb = new StringBuilder();
            // Same presence test as GetParams; both must agree, or the query would name a
            // parameter that was never created.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("search")) sb.Append(" AND (bc.item_no LIKE @search OR bc.item_barcode LIKE @search OR i.item_subno LIKE @search OR i.item_name LIKE @search)");
            if (has("size")) sb.Append(" AND bc.size_id = @size");
            if (has("color")) sb.Append(" AND bc.color_id = @color");
            if (has("item_clsno")) sb.Append(" AND i.item_clsno LIKE @item_clsno");
            if (has("item_brand")) sb.Append(" AND i.item_brand LIKE @item_brand");
            DataRightType rightType;
            string rights;
            bool granted = CheckDataGrant(currentOperId, out rightType, out rights);
            // Data-right filters go into the outer filters with alias i, so they restrict items,
            // not branches.
            Wsm.WsmReportSql.AppendDataRight(sb, UsePriceDataAuthorization(), granted, rightType, rights, _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"), "i");
            StringBuilder branch = new StringBuilder();
            if (has("branch_no")) branch.Append(" AND a.branch_no LIKE @branch_no");
            // Branch filters use alias a, which both subqueries give their source table, so the
            // same text fits both.
            Wsm.WsmReportSql.AppendGrant(branch, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "a.branch_no");
            // Copied before the dates are added, so the stock subquery gets branch limits only.
            StringBuilder flow = new StringBuilder(branch.ToString());
            if (has("beginDate")) flow.Append(" AND a.oper_date >= @beginDate");
            if (has("endDate")) flow.Append(" AND a.oper_date <= @endDate");
            return string.Format(sql, sb.ToString(), flow.ToString(), branch.ToString());
        }

        /// <summary>
        /// Sorts by the item_no column of the outer result.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no ASC";
        
        }
    }
}
