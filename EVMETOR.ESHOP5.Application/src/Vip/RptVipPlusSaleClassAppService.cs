/*
 * Produces a PLUS sales report grouped by item class and by the first four characters of the
 * sale's branch number. The data comes from sale-flow rows flagged VPS, joined to member, item and
 * branch data, with quantities and amounts netted by sell way. GetSqlString hands the parameters
 * from GetParams to VipSaleReportWhere.Append to build the filter clauses. It then may add branch
 * and member grant conditions and an item-grant condition, so the date, branch, item, brand,
 * staff, card and branch-class filters all start in GetParams. GetSumSqlString totals the two
 * netted columns, and the default order puts the highest sales first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员-PLUS业绩明细表AppService
    /// </summary>
    public class RptVipPlusSaleClassAppService : Core.BaseReportAppService<RptVipPlusSaleClassDTO>
    {
        /// <summary>
        /// Area card types for the member grant; brand lookups in GetParams go through _sysSetSrv
        /// from the base class.
        /// </summary>
        private IVipSettingService _sysVipSet; //会员系统设置相关服务

        /// <summary>
        /// Creates the member-setting service that GetSqlString asks whether member management by
        /// area is active.
        /// </summary>
        public RptVipPlusSaleClassAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员的销售流水（续费会员为 VPS 流水），条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The comma joins act as inner joins, so sales with no matching member, item or member
            // branch row are left out. Sell way B is subtracted in both sums, and sell way C adds
            // quantity but no money. Example: rows A 2/20, B 1/10 and C 1/5 net to quantity
            // 2-1+1=2 and money 20-10+0=10.
            string sql = @"SELECT b.item_clsno, dbo.fn_get_cls_name(b.item_clsno) AS item_clsname,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END),
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name
FROM    t_rm_saleflow a, t_rm_vip_info c, t_bd_item_info b, t_bd_branch_info as bd
WHERE   c.card_id = a.card_id AND b.item_no = a.item_no AND bd.branch_no = c.branch_no AND a.spec_flag = 'VPS' {0}
GROUP BY b.item_clsno, LEFT(a.branch_no, 4)";
            StringBuilder where = new StringBuilder();
            // The parameters are rebuilt here with a null time, so for an end date of today their
            // @endDate value is 23:59:59 of that day, not the caller's time. Append receives this
            // list together with a new, separate StringBuilder.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // For operator id "1001" the grant conditions are skipped entirely; every other
            // operator gets them.
            if (currentOperId != "1001")
            {
                // The last arguments pass whether area-based member management is active, whether
                // the vip_otherbranch_qty setting is "0" (with "0" as its fallback value), and
                // IsBranchHeader's result for the current branch.
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // When SetItemGrant returns false, AND 1=2 makes the query return no rows.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // Formatting with the StringBuilder inserts its current text at {0}.
            return string.Format(sql, where);
        }

        /// <summary>
        /// 获取SQL合计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            //需要统计(合计)的列
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each condition adds a parameter only when it is present and non-blank. The same list
            // also drives the where clause through VipSaleReportWhere.Append in GetSqlString, so
            // any new filter added here reaches the query that way.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtmBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime parBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtmBeginDate != null)
                {
                    parBeginDate = dtmBeginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", parBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtmEndDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime parEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later, with a supplied time, uses that time. Otherwise
                // the bound is the end of the given day, 00:00:00 plus 23:59:59.
                if (dtmEndDate != null)
                {
                    ///结束日期为当前日期：查询当前时间，结束日期为之前：时间精确到23:59:59
                    if (DateTime.Compare(dtmEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        parEndDate = time.Value;
                    }
                    else
                    {
                        parEndDate = dtmEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", parEndDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // From here on, every text filter except item_brand is a prefix match: the trimmed
                // value plus %.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand = conditions["item_brand"].ToObject<string>().Trim();
                // When the brand_one_level_6bit setting is "1", GetExactOrPartParam gets false;
                // otherwise it gets true. The setting falls back to "0" when it is unset.
                bool brandOneLevel6bit = "1".Equals(this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                parameters.Add(new SqlParameter("@item_brand", GetExactOrPartParam(brand, !brandOneLevel6bit)));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// 获取默认排序语句（format：A desc）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // sale_money is the netted alias from the grouped query, so the largest net sales come
            // first.
            return "sale_money desc";
        }
    }

    /// <summary>
    /// 会员-PLUS业绩明细表DTO
    /// </summary>
    public class RptVipPlusSaleClassDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 商品分类编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
    }
}
