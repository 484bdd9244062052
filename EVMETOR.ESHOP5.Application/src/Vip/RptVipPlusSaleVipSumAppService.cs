/*
 * Produces a per-member sales summary from sale-flow rows flagged 'VPS', joined to member, item,
 * branch and salesman data. For each member card the SQL sums net sale amounts, counts distinct
 * tickets and finds the date of the last sale. GetSqlString builds the WHERE fragment from the
 * parameters GetParams makes out of the request conditions, narrows it by member/branch and item
 * grants, and formats it into the query. GetSumSqlString and GetDefaultSort supply the totals
 * columns and the default ordering for the base report service.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipPlusSaleVipSumAppService : BaseReportAppService<RptVipPlusSaleVipSumDTO>
    {
        /// <summary>
        /// Settings service consulted only to ask whether member management by area is active when
        /// the grant filter is built.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipPlusSaleVipSumAppService()
        {
            // Created directly in the constructor, so GetSqlString always has an instance to call.
            _sysVipSet = new VipSettingService();
        }
        
        /// <summary>
        /// 查询 SQL：会员的销售流水（续费会员为 VPS 流水），条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Net amount per card: rows with sell_way 'C' add 0, 'B' rows are subtracted and any
            // other way adds, so a 100 sale plus a 30 'B' row nets 70. sale_count counts distinct
            // flow_no, so a ticket with three items counts once. day_notconsume is the number of
            // days from the latest sale to now. The {0} slot receives the built conditions after
            // the fixed spec_flag test.
            string sql = @"SELECT c.card_id, c.card_no, dbo.fn_getName_Tel_Show('0', c.vip_name) AS vip_name,
        dbo.fn_get_card_type_name(c.card_type) AS type_name,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
        c.birthday, c.vip_add, dbo.fn_getName_Tel_Show('1', c.vip_tel) AS vip_tel, dbo.fn_getName_Tel_Show('1', c.mobile) AS mobile,
        dbo.fn_get_oper_name(c.oper_id) AS oper_name, ISNULL(e.sale_name, '') AS sale_name,
        dbo.fn_get_branch_name(c.branch_no) AS branch_name,
        sale_count = COUNT(DISTINCT a.flow_no),
        day_notconsume = DATEDIFF(day, MAX(a.oper_date), GETDATE()),
        oper_date = MAX(a.oper_date)
FROM    t_rm_saleflow a
        JOIN t_rm_vip_info c ON c.card_id = a.card_id
        JOIN t_bd_item_info b ON b.item_no = a.item_no
        JOIN t_bd_branch_info as bd ON bd.branch_no = c.branch_no
        LEFT JOIN t_rm_saleman e ON e.sale_id = c.sale_id
WHERE   a.spec_flag = 'VPS' {0}
GROUP BY c.card_id, c.card_no, c.vip_name, c.card_type, c.birthday, c.vip_add, c.vip_tel, c.mobile, c.oper_id, e.sale_name, c.branch_no";
            StringBuilder where = new StringBuilder();
            // Collects the extra WHERE conditions. The second builder handed to Append is a fresh
            // one that is not read afterwards. GetParams gets a null time, so an end date of today
            // or later still stops at 23:59:59 of that day.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // Operator "1001" skips the branch and member grant filter; every other operator gets
            // it.
            if (currentOperId != "1001")
            {
                // Grant filter inputs are the granted branches, whether area-based member
                // management is active, whether system value vip_otherbranch_qty is "0" (its
                // default), and whether the current branch is a header branch.
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // The item grant applies to every operator, "1001" included. When SetItemGrant returns
            // false, the appended 1=2 makes the query return no rows.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // string.Format puts the collected conditions into {0}; with none, only the VPS test
            // remains.
            return string.Format(sql, where);
        }

        /// <summary>
        /// Totals add up the per-member rows, so sale_count here is the sum of each member's
        /// distinct tickets.
        /// </summary>
        protected override string GetSumSqlString()
        { 
            return "SUM(sale_money) AS sale_money, SUM(sale_count) AS sale_count";
        }

        /// <summary>
        /// A parameter is added only for a condition that is present and not blank after trimming,
        /// so unset filters never reach the SQL. Most text filters get a trailing % for prefix
        /// matching; for example, card_no "88" becomes "88%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paras = new List<SqlParameter>();

           
             if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Kept only if the value parses to null, leaving the lower bound open.
                var beginDateParam = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate != null)
                {
                    beginDateParam = beginDate.Value;
                }

                paras.Add(new SqlParameter("@beginDate", beginDateParam));
            }


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Same open bound for the end when the value parses to null.
                var endDateParam = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end date of today or later, with a snapshot time given, stops at that
                    // time. A past end date stretches to 23:59:59 of that day so the whole last
                    // day counts.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateParam = time.Value;
                    }
                    else
                    {
                        endDateParam = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paras.Add(new SqlParameter("@endDate", endDateParam));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                var brand_no = conditions["item_brand"].ToObject<string>().Trim();
                // The second argument to GetExactOrPartParam is true unless system value
                // brand_one_level_6bit is "1"; the default "0" makes it true.
                bool is_brand_one_level_6bit = "1".Equals(this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                paras.Add(new SqlParameter("@item_brand", base.GetExactOrPartParam(brand_no, !is_brand_one_level_6bit)));
            }


            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !string.IsNullOrEmpty(conditions["mobile"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@sale_man",  conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

        /// <summary>
        /// Largest net sales come first when the caller gives no sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }
}
