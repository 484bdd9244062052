/*
 * Builds a member sales report that totals quantity and amount for each item brand within each
 * four-character branch prefix. GetSqlString fills the query's single placeholder with filter
 * fragments built from the list that GetParams returns, so SQL text and parameter values come from
 * one source. Unless the operator is "1001", it then adds member and branch visibility limits, and
 * last an item grant check that can empty the result. GetSumSqlString and GetDefaultSort give the
 * totals expression and the default order used with that query.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Member purchases totalled by item brand and sale branch: query text, parameters, totals
    /// and sort.
    /// </summary>
    public class RptVipSaleQueryBrandAppService : BaseReportAppService<RptVipSaleQueryBrandDTO>
    {
        /// <summary>
        /// Asked once per query for the operator's area-management value, which is handed on to
        /// AppendGrant.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// Each report instance creates its own VipSettingService, so this dependency is fixed when
        /// the object is built.
        /// </summary>
        public RptVipSaleQueryBrandAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员的销售流水，条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The comma joins act as inner joins, so a sale counts only when its card, its item
            // and the card's issuing branch all exist. Rows with sell_way 'B' subtract both
            // quantity and amount, and 'C' rows add quantity but no amount; e.g. a sale of 3 for
            // 30 plus a 'B' row of 1 for 10 gives sale_qty 2 and sale_money 20. Branches whose
            // codes share the first four characters are merged into one row.
            string sql = @"SELECT b.item_brand, dbo.fn_get_brand_name(b.item_brand) AS item_brandname,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END),
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name
FROM    t_rm_saleflow a, t_rm_vip_info c, t_bd_item_info b, t_bd_branch_info as bd
WHERE   c.card_id = a.card_id AND b.item_no = a.item_no AND bd.branch_no = c.branch_no {0}
GROUP BY b.item_brand, LEFT(a.branch_no, 4)";
            // Every fragment added here must begin with AND, because {0} sits directly after the
            // join conditions in the WHERE clause.
            StringBuilder where = new StringBuilder();
            // The time argument is null, so an end date of today or later is not capped by a
            // caller time and runs to 23:59:59 of that day.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // Operator "1001" skips the member and branch limits, but the item grant check below
            // still applies to it.
            if (currentOperId != "1001")
            {
                // The flag argument is true only when the system value "vip_otherbranch_qty" reads
                // exactly "0".
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // When SetItemGrant returns false, the always-false condition makes the report return
            // no rows.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // The builder is formatted through its ToString, so all collected conditions land
            // after the join conditions and before GROUP BY.
            return string.Format(sql, where);
        }

        /// <summary>
        /// These sums refer to the aliases sale_qty and sale_money, so renaming those columns in
        /// the query would break the totals row.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The totals row sums quantity and amount over every row that matches the filters.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }
        /// <summary>
        /// Every text filter gets a trailing "%" for prefix matching, so the query has to compare
        /// these parameters with LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string,JToken> conditions, DateTime? time)
        {
            // Each parameter is added only when its key exists and its trimmed text is non-empty;
            // a missing key adds nothing.
            List<SqlParameter> sqlParamList = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // An unparsed beginDate falls back to 1900-01-01, leaving the range open at the
                // start.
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
                // If endDate yields no date value, this 9999-01-01 default stays, so the range has
                // no upper limit.
                DateTime t2 = new DateTime(9999, 1, 1, 0, 0, 0);
                if (time2.HasValue)
                {
                    // From today onward the caller's time caps the range; earlier end dates run to
                    // 23:59:59 of that day.
                    if (DateTime.Compare(time2.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        // The caller's time is used as is, so sales later than that moment today
                        // are left out.
                        t2 = time.Value;
                    }
                    else
                    {
                        // e.g. 2020-03-05 gives 2020-03-05 23:59:59, so the whole day is included.
                        t2 = time2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                // Added whenever endDate is non-empty, even when the value stayed at the 9999
                // default.
                sqlParamList.Add(new SqlParameter("@endDate", t2));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The text is trimmed before the suffix, e.g. " 0001 " becomes "0001%", which also
                // matches longer codes such as "00012".
                sqlParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // The member's branch is a prefix match here too, where the balance report
                // compares it exactly.
                sqlParamList.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // A short item code matches every item whose code starts with it, e.g. "12"
                // matches "123" and "1299".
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
                // Operator and salesperson filters are prefix matches as well, so "10" also picks
                // up "100" and "1001".
                sqlParamList.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                // Card face number and card id each get their own prefix parameter; either one may
                // be given alone.
                sqlParamList.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParamList.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // card_type also becomes a prefix pattern here, unlike the balance report, which
                // compares it exactly.
                sqlParamList.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // Returns an empty list when no filter key holds a non-empty value.
            return sqlParamList;
        }
        /// <summary>
        /// Largest sale amount comes first unless the caller gives another sort.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sale_money desc";
        }
    }

    /// <summary>
    /// Property names equal the query's column aliases; the numbers are nullable so a NULL sum can
    /// be held.
    /// </summary>
    public class RptVipSaleQueryBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// Holds the value dbo.fn_get_brand_name returns for the row's brand code.
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 会员卡销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 会员卡销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
    }
}
