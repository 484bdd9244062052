/*
 * Produces the query pieces for a per-item summary of the same stored-value sales rows that the
 * line-level report lists, grouped by item. GetSqlString builds its filter the same way the detail
 * report does: GetParams goes through VipSaleReportWhere.Append, AppendGrant runs for operators
 * other than "1001", and the item grant follows. It then sums quantity, money and pay_amount for
 * each item. The sum list and the default sort use the grouped aliases sale_qty, sale_money and
 * pay_amount.
 */
using JALVINO.Mall.Service;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptSaveComsumItemSumAppService : BaseReportAppService<RptSaveComsumItemSumDTO>
    {
        private IVipSettingService _sysVipSet;
        public RptSaveComsumItemSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }
        /// <summary>
        /// The alias here is sale_qty, not the detail report's sale_qnty, so the two sum lists
        /// cannot be swapped.
        /// </summary>
        protected override String GetSumSqlString()
        {
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(pay_amount) AS pay_amount";
        }

        /// <summary>
        /// 行查询：储值付款单据的销售流水按商品汇总，储值付款额为各行分摊之和（VipSaleReportWhere.SavePayFrom）；
        /// 条件与权限同储值消费商品明细
        /// </summary>
        protected override String GetSqlString(Dictionary<String, JToken> conditions, String currentOperId, String currentBranchNo,
            String currentBranchTradeType, bool isAreaLogin, String currentAreaNo)
        {
            StringBuilder where = new StringBuilder();
            // Same order as the detail report: the parameter conditions first, then the member and
            // branch grant, then the item grant. The item grant applies to every operator, and a
            // false result from SetItemGrant empties the result through " AND 1=2".
            VipSaleReportWhere.Append(where, GetParams(conditions, null), VipSaleReportWhere.SavePayFilters);
            if (currentOperId != "1001")
            {
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // Signs are applied to each row before summing. For one item with a normal row of
            // quantity 3 and a 'B' row of 1, sale_qty is 2; 'C' rows add quantity but no money.
            // where sits between "WHERE 1=1" and GROUP BY, so its pieces must start with " AND ".
            // Every non-aggregate column must also appear in GROUP BY.
            return @"SELECT a.item_no, b.item_name, b.item_size, b.unit_no,
        SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) AS sale_qty,
        SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) AS sale_money,
        SUM(" + VipSaleReportWhere.SavePayAmount + @") AS pay_amount
" + VipSaleReportWhere.SavePayFrom + @"
WHERE 1=1" + where + @"
GROUP BY a.item_no, b.item_name, b.item_size, b.unit_no";
        }

        /// <summary>
        /// Uses the same presence checks and date fallbacks as the detail report's GetParams: a
        /// whitespace-only value adds no parameter, and prefix filters get a trailing "%".
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<String, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // With a null time, which GetSqlString passes, an end date of today or later
                    // still ends at 23:59:59 of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endTime = (DateTime)time;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("mobile") && !String.IsNullOrEmpty(conditions["mobile"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@mobile", conditions["mobile"].ToObject<String>().Trim()));
            }
            if (conditions.ContainsKey("sale_man") && !String.IsNullOrEmpty(conditions["sale_man"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<String>().Trim() + "%"));
            }
            if (conditions.ContainsKey("referrer_no") && !String.IsNullOrEmpty(conditions["referrer_no"].ToObject<String>().Trim()))
            {
                parameters.Add(new SqlParameter("@referrer_no", conditions["referrer_no"].ToObject<String>().Trim()));
            }
            // When sale_id is absent, the parameter is an empty string rather than missing.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // 导购登录只看自己的会员（同储值消费按单报表）
                parameters.Add(new SqlParameter("@sale_flag_id", conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : ""));
            }
            return parameters;
        }

        /// <summary>
        /// Largest sales money comes first by default; sale_money is an alias of the grouped query.
        /// </summary>
        protected override String GetDefaultSort()
        {
            return "sale_money desc";
        }
    }

    /// <summary>
    /// One row per item group. item_size and unit_no come from the item table b and are part of the
    /// grouping key.
    /// </summary>
    public class RptSaveComsumItemSumDTO : BaseReportDTO
    {
        public String item_no { get; set; }
        public String item_name { get; set; }
        public Decimal? sale_qty { get; set; }
        public Decimal? sale_money { get; set; }
        public String item_size { get; set; }
        public String unit_no { get; set; }
        public Decimal? pay_amount { get; set; }
    }
}
