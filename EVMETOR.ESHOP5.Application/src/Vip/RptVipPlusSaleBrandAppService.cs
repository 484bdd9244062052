/*
 * Builds a member renewal sales report that totals quantity and amount for each brand and branch
 * group, where a branch group is the first four characters of the sale branch number. The
 * overrides give the report base its query text, its parameters, a totals expression and a default
 * sort. GetSqlString passes the parameter list from GetParams to VipSaleReportWhere to build the
 * filter text. It then narrows the rows by member/branch and item permissions. Result rows carry
 * the same column names as the RptVipPlusSaleBrandDTO properties.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员续费品牌销售查询
    /// </summary>
    public class RptVipPlusSaleBrandAppService : BaseReportAppService<RptVipPlusSaleBrandDTO>
    {
        /// <summary>
        /// Area card types for the member grant; the brand setting comes through _sysSetSrv.
        /// </summary>
        private IVipSettingService _sysVipSet;
        /// <summary>
        /// The VipSettingService made here is used only in GetSqlString, to ask whether member
        /// management by area is active.
        /// </summary>
        public RptVipPlusSaleBrandAppService()
            : base()
        {
            _sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 查询 SQL：会员的销售流水（续费会员为 VPS 流水），条件按 GetParams 的参数，另加会员/门店与商品数据权限
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows with sell_way 'B' are subtracted and all others added, and 'C' rows add nothing
            // to the amount. For example, a sale of 3 for 30 and a 'B' row of 1 for 10 give
            // sale_qty 2 and sale_money 20. Only flows flagged 'VPS' count. Because grouping uses
            // LEFT(branch_no, 4), branches that share that prefix merge into one row.
            string sql = @"SELECT b.item_brand, dbo.fn_get_brand_name(b.item_brand) AS item_brandname,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END),
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END),
        dbo.fn_get_branch_name(LEFT(a.branch_no, 4)) AS branch_name
FROM    t_rm_saleflow a, t_rm_vip_info c, t_bd_item_info b, t_bd_branch_info as bd
WHERE   c.card_id = a.card_id AND b.item_no = a.item_no AND bd.branch_no = c.branch_no AND a.spec_flag = 'VPS' {0}
GROUP BY b.item_brand, LEFT(a.branch_no, 4)";
            // This text goes into the {0} slot right after the VPS condition, so each fragment
            // added to it must start with its own AND.
            StringBuilder where = new StringBuilder();
            // The time argument is null here, so GetParams never uses the snapshot cutoff for this
            // query, and an end date of today still becomes 23:59:59 of today.
            VipSaleReportWhere.Append(where, new StringBuilder(), GetParams(conditions, null));
            // Operator "1001" skips the member/branch permission filter completely, but the item
            // permission check below still applies to it.
            if (currentOperId != "1001")
            {
                // The last flags are whether member management by area is active, whether setting
                // vip_otherbranch_qty is "0" (it counts as "0" when unset), and whether the
                // current branch is a header branch.
                VipSaleReportWhere.AppendGrant(where, conditions, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false),
                    _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo), currentBranchNo, currentBranchTradeType,
                    isAreaLogin, SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0", IsBranchHeader(currentBranchNo));
            }
            // When SetItemGrant returns false, 1=2 makes the query return no rows instead of
            // returning rows with no item filter.
            if (!SetItemGrant(currentOperId, where))
            {
                where.Append(" AND 1=2");
            }
            // The SQL text has no other braces, so string.Format only fills the filter slot.
            return string.Format(sql, where);
        }

        protected override string GetSumSqlString()
        {
            // Totals the quantity and amount columns that the brand query returns; it assumes that
            // query outputs columns named sale_qty and sale_money.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money";
        }

        /// <summary>
        /// Parameters of the query; GetSqlString adds one condition for each of them. Text filters get a trailing % for prefix LIKE.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A filter is added only when its key exists and its trimmed value is not empty, so a
            // value of only spaces adds neither a parameter nor a condition.
            List<SqlParameter> lst = new List<SqlParameter>();
            //开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the text is present but converts to null, the start stays at 1900-01-01,
                // which leaves the lower bound open.
                DateTime dtBegin = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    dtBegin = beginDate.Value;
                }
                lst.Add(new SqlParameter("@beginDate", dtBegin));
            }
            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // The same applies here: a null conversion leaves the upper bound at 9999-01-01.
                DateTime dtEnd = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For an end date of today or later, the caller's snapshot time is the cutoff.
                    // Past dates are pushed to 23:59:59 of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dtEnd = time.Value;
                    }
                    else
                    {
                        DateTime dtTemp = endDate.Value;
                        DateTime dtTemp2 = dtTemp.AddHours(23);
                        dtEnd = dtTemp2.AddMinutes(59).AddSeconds(59);
                    }
                }
                lst.Add(new SqlParameter("@endDate", dtEnd));
            }
            //受理门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Values are trimmed before the wildcard is added, so " 0102 " becomes "0102%" and
                // matches every branch number that starts with 0102.
                lst.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //所属门店
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim() + "%"));
            }
            //商品编号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //商品类别
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string item_brand = conditions["item_brand"].ToObject<string>().Trim();
                //是否启用按 首字母 + 品牌英文首字母2位（实现5位定长）查询
                bool IsNotUseSixBrand = "1".Equals(_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"));
                lst.Add(new SqlParameter("@item_brand", GetExactOrPartParam(item_brand, !IsNotUseSixBrand)));
            }
            //操作人
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //所属导购员
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            //IC卡号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            //会员卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //会员卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            //受理门店类型
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                lst.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            return lst;
        }

        protected override string GetDefaultSort()
        {
            // The largest net sale amount comes first, using the alias that the SELECT computes.
            return "sale_money desc";
        }
    }

    /// <summary>
    /// 续费品牌销售查询
    /// </summary>
    public class RptVipPlusSaleBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// Each property name equals a column alias in the SELECT of GetSqlString.
        /// </summary>
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        /// <summary>
        /// Holds the net quantity, with 'B' rows already subtracted in SQL.
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// Holds the net amount, with 'B' rows subtracted and 'C' rows counted as zero.
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// Holds the name looked up from the four-character branch prefix, not the full branch
        /// number.
        /// </summary>
        public string branch_name { get; set; }
    }
}
