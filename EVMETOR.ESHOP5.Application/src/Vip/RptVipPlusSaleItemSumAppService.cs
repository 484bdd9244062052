/*
 * Builds the SQL for a member report that totals sale quantity and amount per item and per
 * four-character branch-number prefix. GetSqlString fills two fragments, an inner filter placed
 * before GROUP BY and an outer filter applied to the grouped rows. It gets these from
 * VipSaleReportWhere using the parameter list from GetParams, then adds branch and member grant
 * rules and item grant rules. The query text and the parameters come from separate calls but name
 * the same @ placeholders, so a condition added to one must be matched in the other. The DTO's
 * property names follow the column aliases of the query.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员商品销售数量金额查询
    /// </summary>
    public class RptVipPlusSaleItemSumAppService : BaseReportAppService<RptVipPlusSaleItemSumDTO>
    {
        /// <summary>
        /// Member-setting service created in the constructor; GetSqlString uses it only to ask
        /// whether area-based member management is active for the current login.
        /// </summary>
        private IVipSettingService _sysVipSet = null;
         
        public RptVipPlusSaleItemSumAppService()
        {
            // Each report instance gets its own VipSettingService, so the field is set before any
            // GetSqlString call.
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员的销售流水（续费会员为 VPS 流水），条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Return rows ('B') count as negative quantity and negative amount, 'C' rows add
            // quantity but no amount, and all other rows add both. For example, an item with rows
            // A qty 3/money 30, B qty 1/money 10 and C qty 2/money 20 gives sale_qty 3-1+2=4 and
            // sale_money 30-10+0=20. Grouping on LEFT(a.branch_no, 4) merges all branches that
            // share the same first four characters into one row, and branch_name is looked up for
            // that prefix. {0} filters raw flow rows, while {1} filters the grouped, derived table
            // aa.
            string sql = @"SELECT * FROM (SELECT b.item_no, b.item_name, b.item_size, b.unit_no,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END),
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name
FROM    t_rm_saleflow a, t_rm_vip_info c, t_bd_item_info b, t_bd_branch_info as bd
WHERE   c.card_id = a.card_id AND b.item_no = a.item_no AND bd.branch_no = c.branch_no AND a.spec_flag = 'VPS' {0}
GROUP BY b.item_no, b.item_name, b.item_size, b.unit_no, LEFT(a.branch_no, 4)) aa {1}";
            StringBuilder where = new StringBuilder();
            StringBuilder outer = new StringBuilder();
            // GetParams is called here with a null time, so the "today or later" end-date rule
            // never applies when the SQL text is built. VipSaleReportWhere.Append writes into both
            // builders.
            VipSaleReportWhere.Append(where, outer, GetParams(conditions, null));
            // Branch and member grant conditions are appended for every operator except "1001".
            // Among other inputs, AppendGrant receives whether the vip_otherbranch_qty setting is
            // "0" and whether the current branch is a head branch.
            if (currentOperId != "1001")
            {
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // If SetItemGrant returns false, the operator gets no item rows: the always-false
            // "1=2" empties the result instead of showing unfiltered data.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // The outer WHERE is emitted only when some outer condition was written; "1=1" lets
            // each outer fragment begin with AND.
            return string.Format(sql, where, outer.Length > 0 ? " WHERE 1=1" + outer : "");
        }

        /// <summary>
        /// 获取总计的sql字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // These aggregate the outer aliases sale_qty and sale_money, not the raw flow columns,
            // so they only work over the result of GetSqlString.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// A parameter is added only when its key is present and its trimmed text is non-empty.
        /// Most text filters get a trailing "%" for prefix matching, so branch_no "0012" becomes
        /// "0012%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            // If the value cannot be read as a date, the start falls back to 1900-01-01, which in
            // effect sets no lower bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                DateTime sdate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    sdate = date.Value;
                }
                list.Add(new SqlParameter("@beginDate", sdate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime edate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (date.HasValue)
                {
                    // When the end date is today or later and the caller supplies a time, that
                    // time becomes the upper bound. Otherwise the bound is 23:59:59 on the chosen
                    // day, so all of that day is included. With no readable date, a far-future
                    // fallback is used.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        edate = time.Value;
                    }
                    else
                    {
                        // Moving to the last second of the day is needed because the date arrives
                        // at midnight. A bound of day D at 00:00:00 would leave out every sale
                        // made later on day D.
                        edate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", edate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string val = conditions["item_brand"].ToObject<string>().Trim();
                // Whether the brand match is exact or partial depends on the brand_one_level_6bit
                // setting: GetExactOrPartParam gets true unless the setting is "1".
                bool yes = "1".Equals(this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0")) ? true : false;
                list.Add(new SqlParameter("@item_brand", GetExactOrPartParam(val, !yes)));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // A blank value or the literal "0" means no amount limit. Other values are parsed as
            // decimal, so text that is not a number fails at this point.
            if (conditions.ContainsKey("min_money") && !string.IsNullOrEmpty(conditions["min_money"].ToObject<string>().Trim())
                && conditions["min_money"].ToObject<string>().Trim() != "0")
            {
                list.Add(new SqlParameter("@min_money", conditions["min_money"].ToObject<decimal>()));
            }
            if (conditions.ContainsKey("max_money") && !string.IsNullOrEmpty(conditions["max_money"].ToObject<string>().Trim())
               && conditions["max_money"].ToObject<string>().Trim() != "0")
            {
                list.Add(new SqlParameter("@max_money", conditions["max_money"].ToObject<decimal>()));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return list;
        }


        /// <summary>
        /// 获取默认的排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the outer alias sale_money, highest first.
            return "sale_money desc";
        }

    
    }

    /// <summary>
    /// 会员商品销售数量金额 DTO
    /// </summary>
    public class RptVipPlusSaleItemSumDTO : BaseReportDTO
    {
        /// <summary>
        /// Each property name matches a column alias of the query. The amount columns are nullable
        /// so that a SQL NULL can be mapped.
        /// </summary>
        public string item_no { get; set; }
        public string item_name { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_money { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string branch_name { get; set; }
    }
}
