/*
 * Builds the SQL and parameters for a VIP sales history report. The inner query joins sales flow
 * history, VIP info and item info through conditions in its WHERE clause. It groups rows per card
 * and per flow_no and oper_date, netting money and quantity by sell_way. Row-level filters go into
 * the inner WHERE through sbWhere. Bounds on the aggregated sale_money go into an outer WHERE
 * through sbWhere1, so they are checked per grouped sale rather than per item line. GetParams
 * supplies matching values and adds '%' to most text filters, so those LIKE filters match by
 * prefix. Totals and default sort both use sale_money and sale_qty.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipSaleQueryHisAppService : BaseReportAppService<RptVipSaleQueryHisDTO>
    {
        /// <summary>
        /// Fills {0} with the row-level WHERE and {1} with the filter on the aggregated amount,
        /// then returns the finished query.
        /// </summary>
        protected override string GetSqlString(Dictionary<string,JToken> conditions,string currentOperId,string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // sell_way 'C' adds quantity but no money, 'B' subtracts both, and every other
            // sell_way adds both. For example, a flow holding one other-way row of 100 with
            // quantity 2 and one 'B' row of 30 with quantity 1 yields sale_money 70 and sale_qty
            // 1.
            string sql = @"
                 SELECT card_type ,
                        type_name ,
                        oper_date,
                        sale_money ,
                        sale_qty ,
                        card_id ,
                        card_no ,
                        vip_name ,
                        birthday ,
                        vip_add ,
                        vip_tel ,
                        mobile ,
                        oper_name ,
                        flow_no
                 FROM   ( SELECT    c.card_type ,
                                    type_name = dbo.fn_get_card_type_name(c.card_type) ,
                                    a.flow_no ,
                                    a.oper_date,
                                    sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) ,
                                    sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
                                    c.card_id ,
                                    c.card_no ,
                                    c.vip_name ,
                                    c.birthday ,
                                    c.vip_add ,
                                    c.vip_tel ,
                                    c.mobile ,
                                    dbo.fn_get_oper_name(c.oper_id) AS oper_name
                          FROM      t_rm_saleflow_his a ,
                                    t_rm_vip_info c ,
                                    t_bd_item_info b
                                    {0}
                          GROUP BY  c.card_type ,
                                    c.card_id ,
                                    c.card_no ,
                                    c.vip_name ,
                                    c.birthday ,
                                    c.vip_add ,
                                    c.vip_tel ,
                                    c.mobile ,
                                    c.oper_id ,
                                    a.flow_no,
                                    a.oper_date
                        ) aa
                {1}";
            // sbWhere collects conditions on individual flow rows. sbWhere1 collects conditions on
            // the grouped totals in the outer query.
            StringBuilder sbWhere = new StringBuilder();
            StringBuilder sbWhere1 = new StringBuilder();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbWhere.Append(@" AND a.oper_date <= @endDate ");
            }
            // These join conditions are always appended because the FROM list is comma-separated.
            // As a result, the inner WHERE is never empty.
            sbWhere.Append(" AND c.card_id = a.card_id");
            sbWhere.Append(" AND b.item_no = a.item_no");

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams adds '%' to the card_id, card_no, branch, item, operator, salesman and
                // mobile values, so each of those LIKE filters is a prefix match.
                sbWhere.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // The card_type value is passed without '%', so this LIKE matches exactly unless
                // the value itself holds wildcards.
                sbWhere.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters on the branch that recorded the sale (a), whereas vipbranch_no
                // filters on the branch the card belongs to (c).
                sbWhere.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.branch_no LIKE @vipbranch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND b.item_brand LIKE @item_brand");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND a.oper_id LIKE @oper_id");
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND (a.sale_man LIKE @sale_man)");
            }
            // A min_money or max_money of "0" or blank adds no bound. The bound applies to the
            // netted sale_money of each grouped row, so it cannot live in the inner WHERE.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_money >=@min_money");
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sbWhere1.Append(" AND aa.sale_money <=@max_money");
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sbWhere.Append(" AND c.mobile LIKE @mobile");
            }
            string whereS = sbWhere.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere.ToString()) : "";
            // With no amount bounds set, {1} is empty and the outer query returns every grouped
            // row.
            string whereS1 = sbWhere1.Length > 0 ? string.Format(" WHERE 1=1 {0}", sbWhere1.ToString()) : "";
            // Placeholder order matters: {0} goes inside the derived table aa, and {1} goes after
            // it.
            string sqlNew = string.Format(sql, whereS, whereS1);
            return sqlNew;
        }
        protected override string GetSumSqlString()
        {
            // Both sums use the netted values from the inner query, so 'B' rows reduce the totals.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// Builds one parameter per placeholder emitted by GetSqlString. The time argument only
        /// affects the end-date bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string,JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                DateTime t1 = new DateTime(1900, 1, 1, 0, 0, 0);
                if (time1.HasValue)
                {
                    t1 = time1.Value;
                }
                sqlParamList.Add(new SqlParameter("@beginDate", t1));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? time2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime t2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (time2.HasValue)
                {
                    // An end date on or after today uses the supplied time as the upper bound. An
                    // earlier date becomes 23:59:59 of that day. A null conversion leaves the
                    // bound at 9999-01-01.
                    if (DateTime.Compare(time2.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        t2 = time.Value;
                    }
                    else
                    {
                        t2 = time2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParamList.Add(new SqlParameter("@endDate", t2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing '%' makes "01" match every branch number that begins with "01".
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim() + "%"))
            {
                sqlParamList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim()) && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                // The amount is converted to decimal so the comparison with the aggregated
                // sale_money is numeric.
                sqlParamList.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim()) && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                sqlParamList.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            return sqlParamList;
        }
        protected override string GetDefaultSort()
        {
            // Grouped sales are listed from the highest netted amount down.
            return "sale_money desc";
        }
    }
}
