/*
 * Supplies, through overrides of RptPriceChangeBaseAppService, the SQL fragments and parameters
 * for the price-change difference report over t_pc_price_flow_detail. For each price kind, the
 * select list computes the old and new values and a difference weighted by stock, with stock
 * forced to zero for operators who lack the stock right. The sum list totals those difference
 * aliases, so its names must match the aliases in the select list. GetParams turns the request's
 * condition dictionary into date-range and pattern parameters, adding a filter parameter only for
 * conditions that are present and non-blank.
 */
using System;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// The generic argument is the row type RptPriceChangeDiffQueryDTO, whose properties share
    /// their names with most of the aliases PriceChangeSelect produces.
    /// </summary>
    public class RptPriceChangeDiffQueryAppService : RptPriceChangeBaseAppService<RptPriceChangeDiffQueryDTO>
    {
        /// <summary>
        /// 调价差额 = (新价 - 原价) × 库存；没有查看库存权限时库存与差额为 0（同成本价变更查询）。
        /// 售价、批发价、会员价、方案价依次为明细的 price1、price3、price2、price4（同调价单明细）。
        /// </summary>
        protected override string PriceChangeSelect(string currentOperId)
        {
            // The chosen expression is inserted at every {0}, so the stock_qty column and all five
            // differences use the same value. With the right, a null stock counts as 0; without
            // it, every difference is 0.00.
            string stock = new OperGrantService().HasStockRight(currentOperId) ? "isnull(t_pc_price_flow_detail.stock_qty,0)" : "0.00";
            // Example with stock 5: old_price 10 and new_price 12 give diffprice 10. Scheme prices
            // are null-guarded, so a null old_price4 and a new_price4 of 3 give diffschemeprice
            // 15, while a null in any other old or new price makes that difference null.
            return string.Format(@"DISTINCT t_pc_price_flow_detail.flow_id, t_pc_price_flow_detail.sheet_no, t_pc_price_flow_master.branch_no,
                         t_bd_branch_info.branch_name, t_pc_price_flow_master.valid_flag, t_pc_price_flow_master.oper_date,
                         t_pc_price_flow_detail.item_no, t_bd_item_info.item_name, t_bd_item_info.item_subno, t_bd_item_info.unit_no,
                         t_bd_item_info.item_size, t_bd_item_info.item_clsno, stock_qty = {0},
                         t_pc_price_flow_detail.old_price, t_pc_price_flow_detail.new_price,
                         (t_pc_price_flow_detail.new_price - t_pc_price_flow_detail.old_price) * {0} AS diffprice,
                         t_pc_price_flow_detail.old_price1 AS old_saleprice, t_pc_price_flow_detail.new_price1 AS new_saleprice,
                         (t_pc_price_flow_detail.new_price1 - t_pc_price_flow_detail.old_price1) * {0} AS diffsaleprice,
                         t_pc_price_flow_detail.old_price3 AS old_baseprice, t_pc_price_flow_detail.new_price3 AS new_baseprice,
                         (t_pc_price_flow_detail.new_price3 - t_pc_price_flow_detail.old_price3) * {0} AS diffbaseprice,
                         t_pc_price_flow_detail.old_price2 AS old_vipprice, t_pc_price_flow_detail.new_price2 AS new_vipprice,
                         (t_pc_price_flow_detail.new_price2 - t_pc_price_flow_detail.old_price2) * {0} AS diffvipprice,
                         isnull(t_pc_price_flow_detail.old_price4,0.0) AS old_schemeprice, isnull(t_pc_price_flow_detail.new_price4,0.0) AS new_schemeprice,
                         (isnull(t_pc_price_flow_detail.new_price4,0.0) - isnull(t_pc_price_flow_detail.old_price4,0.0)) * {0} AS diffschemeprice", stock);
        }

        /// <summary>
        /// Sums the aliases from PriceChangeSelect. SQL SUM skips nulls, so a row whose difference
        /// is null adds nothing to that total.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(diffprice) AS diffprice,SUM(diffsaleprice) AS diffsaleprice,
                    SUM(diffbaseprice) AS diffbaseprice,SUM(diffvipprice) AS diffvipprice,SUM(diffschemeprice) AS diffschemeprice";
        }

        /// <summary>
        /// Orders by flow_id descending, so the largest flow_id is listed first.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "flow_id desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // Wide defaults apply when a date is absent, blank or converts to null, so that side
            // of the range is effectively open.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate != null)
                {
                    beginDate = tmpDate.Value;
                }
            }
            paras.Add(new SqlParameter("@oper_date_start", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate != null)
                {
                    // An end date earlier than today is pushed to 23:59:59 of that day, so the
                    // whole day is included. An end date of today or later keeps its own time, so
                    // a bare date of today stops at midnight.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now.Date) < 0){
                        // 将日期转为当天的最后时间23点59分59秒
                        endDate =  tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }else{
                        endDate = tmpDate.Value;
                    }
                }
            }
            paras.Add(new SqlParameter("@oper_date_end", endDate));
            // Class and branch filters get a trailing % for prefix matching.
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no yields two parameters: a prefix pattern and the exact trimmed value.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                paras.Add(new SqlParameter("@branch_no1", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item number is matched anywhere in the value, with % on both sides, unlike
                // the other filters, which match a prefix.
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Dashes are removed from the sheet number before the prefix pattern is built; for
                // example, AB-12 becomes AB12%.
                paras.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Replace("-", "").Trim() + "%"));

            }
            // The login-branch parameter comes from the base class and is added last in every
            // call.
            paras.Add(LoginBranchParam());
            return paras;
        }
    }
}
