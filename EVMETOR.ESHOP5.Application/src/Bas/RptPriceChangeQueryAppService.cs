/*
 * Defines the price change query report as overrides of RptPriceChangeBaseAppService for
 * RptPriceChangeQueryDTO rows. The overrides supply a DISTINCT column list over the price flow
 * detail, price flow master and item tables, a default sort that puts the newest effective sheets
 * first, and SQL parameters built from the JSON filter conditions. The date range is always sent,
 * widened to defaults when no dates are given. The other filters become parameters only when they
 * are non-blank, and most of them are turned into prefix LIKE patterns.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 进售价变更查询
    /// </summary>
    public class RptPriceChangeQueryAppService : RptPriceChangeBaseAppService<RptPriceChangeQueryDTO>
    {
        /// <summary>
        /// 调价单明细：原/新进价（price）、售价（price1）、会员价（price2）、批发价（price3）、方案价（price4）及会员价2～5
        /// </summary>
        protected override string PriceChangeSelect(string currentOperId)
        {
            // Returns only the column list, starting at DISTINCT, without the SELECT keyword.
            // Every column name or alias here matches a property of RptPriceChangeQueryDTO. Each
            // pro_codeN is resolved to its code_name through a correlated subquery on
            // t_bd_base_code, using type_no 'S'+N and the item's matching pro_codeN. currentOperId
            // does not change the text.
            return @"DISTINCT t_pc_price_flow_detail.item_no, t_bd_item_info.unit_no, t_bd_item_info.item_size, t_bd_item_info.item_name,
                         t_pc_price_flow_master.branch_list, t_pc_price_flow_master.valid_date, t_pc_price_flow_master.valid_flag,
                         t_pc_price_flow_detail.sheet_no, t_bd_item_info.item_clsno,
                         t_pc_price_flow_detail.old_price, t_pc_price_flow_detail.new_price,
                         t_pc_price_flow_detail.old_price1, t_pc_price_flow_detail.new_price1,
                         t_pc_price_flow_detail.old_price2, t_pc_price_flow_detail.new_price2,
                         t_pc_price_flow_detail.old_price3, t_pc_price_flow_detail.new_price3,
                         t_pc_price_flow_detail.old_price4, t_pc_price_flow_detail.new_price4,
                         t_pc_price_flow_detail.old_vip2, t_pc_price_flow_detail.new_vip2,
                         t_pc_price_flow_detail.old_vip3, t_pc_price_flow_detail.new_vip3,
                         t_pc_price_flow_detail.old_vip4, t_pc_price_flow_detail.new_vip4,
                         t_pc_price_flow_detail.old_vip5, t_pc_price_flow_detail.new_vip5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=t_bd_item_info.pro_code3) as pro_code3,
                (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=t_bd_item_info.pro_code4) as pro_code4,
                (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=t_bd_item_info.pro_code5) as pro_code5,
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=t_bd_item_info.pro_code6) as pro_code6";
        }

        protected override string GetSumSqlString()
        {
            return "";
        }

        protected override string GetDefaultSort()
        {
            // Newest effective date first. Rows sharing a valid_date are ordered by sheet_no, also
            // descending. Both columns are in the select list.
            return "valid_date desc,sheet_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var ps = new List<SqlParameter>();
            // These wide defaults keep both date parameters bound when the caller sends no dates.
            // With no filters, the range runs from 1900-01-01 to 9999-01-01.
            DateTime beginDate = DateTime.Parse("1900-01-01 00:00:00");
            DateTime endDate = DateTime.Parse("9999-01-01 00:00:00");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the value does not convert to a date (null result), the 1900 default is kept.
                var t = conditions["beginDate"].ToObject<DateTime?>();
                if (t != null)
                    beginDate = (DateTime)t;
            }
            ps.Add(new SqlParameter("@oper_date_start", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var t = conditions["endDate"].ToObject<DateTime?>();
                if (t != null)
                {
                    // An end date before today is stretched to 23:59:59 of that day, so a midnight
                    // value covers the whole day. An end date of today or later keeps its given
                    // time unchanged.
                    if (DateTime.Compare((DateTime)t, DateTime.Now.Date) >= 0)
                        endDate = (DateTime)t;
                    else
                        endDate = ((DateTime)t).AddHours(23).AddMinutes(59).AddSeconds(59);
                }
            }
            ps.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // A trailing % makes this a prefix pattern, e.g. "01" matches "0101".
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Two parameters come from one branch_no value: @branch_no is a prefix pattern
                // ("12%"), and @branch_no1 is the exact trimmed code ("12").
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                ps.Add(new SqlParameter("@branch_no1", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, item_no is wrapped in % on both sides, so "123"
                // matches anywhere inside the item number.
                ps.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Hyphens are stripped before the prefix % is added, so "PC-0001" becomes
                // "PC0001%".
                ps.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Replace("-", "").Trim() + "%"));
            }
            // Added unconditionally, as the last parameter, after all optional filters.
            ps.Add(LoginBranchParam());

            return ps;
        }
    }
}
