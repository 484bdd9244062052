/*
 * Builds a member item sales ranking report on top of BaseReportAppService. GetSqlString produces
 * grouped SQL over the sales flow, member, item and branch tables; GetParams binds the filter
 * values; GetSumSqlString gives the totals; GetDefaultSort gives the order. GetSqlString calls
 * GetParams itself to pick the WHERE fragments. It then adds store and card-type grants for every
 * operator except "1001", and item grants for everyone. Rows land in RptVipSaleRankItemDTO, whose
 * properties carry the SQL column names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员商品销售排行 Application/service
    /// </summary>
    public class RptVipSaleRankItemAppService : BaseReportAppService<RptVipSaleRankItemDTO>
    {
        /// <summary>
        /// Used only in GetSqlString, where it supplies the area card-type setting for the grant
        /// fragment.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptVipSaleRankItemAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员的销售流水，条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Returns ('B') count negatively in both sums, and sell_way 'C' adds quantity but no
            // money. For example, a sale of 3 and a 'B' return of 1 give sale_qty 2. Any fragment
            // placed in {0} must begin with AND so that it follows the join conditions.
            string sql = @"SELECT c.card_type, dbo.fn_get_card_type_name(c.card_type) AS type_name,
        b.item_no, b.item_name, b.item_size, b.unit_no,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END),
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END)
FROM    t_rm_saleflow a, t_rm_vip_info c, t_bd_item_info b, t_bd_branch_info as bd
WHERE   c.card_id = a.card_id AND b.item_no = a.item_no AND bd.branch_no = c.branch_no {0}
GROUP BY c.card_type, b.item_no, b.item_name, b.item_size, b.unit_no";
            StringBuilder where = new StringBuilder();
            // GetParams gets no time here, so its end-of-today cut-off is never chosen on this
            // path. The filter values reach the helper through that list.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // Operator "1001" skips the store and card-type grants, but the item grant below still
            // applies.
            if (currentOperId != "1001")
            {
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // A failed item grant appends "1=2", so the report comes back empty instead of
            // unfiltered.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // Only {0} is replaced. The SQL text has no other braces, so Format leaves it
            // unchanged.
            return string.Format(sql, where);
        }

        /// <summary>
        /// Summed columns must keep these aliases, because the DTO reads back sale_qty and
        /// sale_money by name.
        /// </summary>
        protected override string GetSumSqlString()
        { 
            // These sums run over the grouped rows, so they total the already netted quantities
            // and money.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Each condition adds a parameter only when its key is present and its trimmed text is
        /// non-empty. This report alone also accepts an item_no prefix.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var lstParam = new List<SqlParameter>();
            // A key that is present but blank is ignored just like a missing key, so no @beginDate
            // is bound.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? fromDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text does not parse to a date, 1900-01-01 is used, which leaves the range
                // open at the start.
                var fromDateParam = new DateTime(1900, 1, 1, 0, 0, 0);
                if (fromDate.HasValue)
                {
                    fromDateParam = fromDate.Value;
                }
                lstParam.Add(new SqlParameter("@beginDate", fromDateParam));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? toDate = conditions["endDate"].ToObject<DateTime?>();
                // If the text does not parse to a date, 9999-01-01 is used, which leaves the range
                // open at the end.
                var toDateParam = new DateTime(9999, 1, 1, 0, 0, 0);
                if (toDate.HasValue)
                {
                    //当查询结束日期>=当前日期时,改为指定查询日期。避免当前日期时区作为查询范围。
                    //查询结束时间只能取到时间戳为查询开始时间为止。
                    if (DateTime.Compare(toDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // The end is cut at the given moment rather than at midnight. For example,
                        // an end date of today with time 14:30 binds 14:30 today.
                        toDateParam = (DateTime)time;
                    }
                    else
                    {
                        // A past end date is widened to the last second of that day, so 2015-03-10
                        // becomes 2015-03-10 23:59:59.
                        toDateParam = toDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                lstParam.Add(new SqlParameter("@endDate", toDateParam));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Store numbers are also matched by prefix: "01" binds "01%" and matches every
                // store code that starts with 01.
                lstParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item numbers are matched by prefix, so a partial code lists every item that
                // starts with it.
                lstParam.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            #region VIP卡条件

            // The card filters all bind prefixes, so card_type "1" becomes "1%" and also matches a
            // type such as "10".
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lstParam.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            #endregion

            return lstParam;
        }

        /// <summary>
        /// Gives the ranking order of the report.
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows come back largest sale_money first; card_type is only a tie-breaker.
            return "sale_money desc,card_type desc";
        }
    }

    /// <summary>
    /// Each row holds one card type and item pair from the grouped query.
    /// </summary>
    public class RptVipSaleRankItemDTO : BaseReportDTO
    {
        /// <summary>
        /// Holds the display name that fn_get_card_type_name returns for the row's card_type.
        /// </summary>
        public string type_name { get; set; }

        public string item_no { get; set; }

        public string item_name { get; set; }

        /// <summary>
        /// Holds the net quantity after returns, which can be zero or negative when returns
        /// outweigh sales.
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// Holds the net money with 'C' rows counted as zero, and it is the main ranking key.
        /// </summary>
        public decimal? sale_money { get; set; }
    
        public string item_size { get; set; }

        public string unit_no { get; set; }
    }
}
