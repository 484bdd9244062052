/*
 * Builds the SQL text and parameters for a report that ranks VIP card sales by item brand and card
 * type. GetSqlString assembles a WHERE clause from the request conditions, the operator's branch
 * and area scope and the brand or class data grant. It splices that clause into a grouped SELECT
 * over the sale flow, item, VIP and branch tables. GetParams reads the same condition keys and
 * supplies the @-placeholder values. For the eight filter keys, each placeholder is appended under
 * the same emptiness check that adds its value, so the two methods must be changed together.
 */
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleRankBrandAppService : BaseReportAppService<RptVipSaleRankBrandDTO>
    {
        #region 属性和服务

        #endregion

        #region CONSTRUCT

        /// <summary>
        /// Assigns _sysVipSet, which is declared outside this part of the class, to a new
        /// VipSettingService.
        /// </summary>
        public RptVipSaleRankBrandAppService()
        {
           
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        #endregion

        #region 10.会员销售品牌排行

        /// <summary>
        /// Returns the finished SQL, with rows summed per brand and card type. When currentOperId
        /// is "1001", the branch and area block is skipped, and only the condition filters and the
        /// data grant step narrow the rows.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rows with sell_way 'B' count negatively in both sums, and 'C' rows add quantity but
            // no money. For example, a normal row (qty 3, money 30), a 'B' row (qty 1, money 10)
            // and a 'C' row (qty 2, money 20) give sale_qty 4 and sale_money 20. The tables are
            // comma-joined, so every join predicate must come from the WHERE text put at {0}.
            var sql = @"
SELECT  b.item_brand ,
        dbo.fn_get_brand_name(b.item_brand) AS item_brandname ,
        d.card_type ,
        dbo.fn_get_card_type_name(d.card_type) type_name ,
        sale_qty = SUM(CASE a.sell_way WHEN 'B' THEN -a.sale_qnty ELSE a.sale_qnty END) ,
        sale_money = SUM(CASE a.sell_way WHEN 'C' THEN 0 WHEN 'B' THEN -a.sale_money ELSE a.sale_money END) 
FROM    t_rm_saleflow a ,
        t_bd_item_info b ,
        t_rm_vip_info d ,
		t_bd_branch_info as bd  
{0}
GROUP BY b.item_brand,d.card_type";
            // Join predicates are appended first; without them the comma-joined tables would form
            // a cross product.
            StringBuilder whereSql = new StringBuilder();
            whereSql.Append(" AND a.item_no = b.item_no");
            whereSql.Append(" AND a.card_id = d.card_id");
            whereSql.Append(" AND d.branch_no = bd.branch_no ");
            // Each optional filter is added only when its key exists and its trimmed value is
            // non-empty. GetParams repeats this test, so the placeholder and its value stay
            // paired. The LIKE filters act as prefix matches because GetParams appends "%".
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.oper_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND d.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND d.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND d.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND b.item_brand LIKE @item_brand");
            }

            if (currentOperId != "1001")
            {
                var _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
                string oper_branch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                // With sale_flag true, only cards whose sale_id equals @sale_id are kept, and the
                // card-type and VIP-branch rules are skipped. The sales-branch restriction further
                // down still applies.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereSql.Append(" and( d.sale_id = @sale_id ) ");
                }
                else
                {
                    // When this list is non-empty, it is inserted as-is into an IN clause on
                    // card_type and takes priority over the branch rules.
                    string viprank_list = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // For branch "0000" with area login, the order is: card-type list first, then
                    // the first four characters of the VIP's branch within oper_branch. Failing
                    // both, AND 1=2 matches no rows and the report comes back empty.
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(viprank_list))
                        {
                            whereSql.Append(" and d.card_type in (" + viprank_list + ") ");
                        }
                        else if (!string.IsNullOrEmpty(oper_branch))
                        {
                            whereSql.Append(" AND left(d.branch_no,4) IN(" + oper_branch + ")");
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        // Without a card-type list, a trade type "1" branch admits VIPs registered
                        // at branches headed by oper_branch or at the trade type "1" branch with
                        // that number; IsVipOnly "0" also admits VIPs of non-vip-only branches.
                        // Otherwise IsVipOnly "0" admits any VIP of a non-vip-only branch. Any
                        // other value keeps vip-only branches within oper_branch.
                        // conditions["IsVipOnly"] is read without ContainsKey, so the key must be
                        // present here or the indexer throws KeyNotFoundException.
                        if (!string.IsNullOrEmpty(viprank_list))
                        {
                            whereSql.Append(" and d.card_type in (" + viprank_list + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereSql.Append(" AND ( bd.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + oper_branch + " or (trade_type = '1' and branch_no =" + oper_branch + ") ) )");
                            }
                            else
                            {
                                whereSql.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + oper_branch + " or (trade_type = '1' and branch_no =" + oper_branch + ") )");
                            }
                        }
                        else if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            whereSql.Append(" AND bd.isviponly='0'");
                        }
                        else
                        {
                            whereSql.Append(" AND bd.isviponly='1'");
                            whereSql.Append(" AND d.branch_no IN(" + oper_branch + ")");
                        }
                    }
                }
                // This step limits where the sale happened (a.branch_no), not the VIP's home
                // branch. It runs for any branch other than "0000". It also runs for "0000" with
                // area login when oper_branch is empty, and then the inner check adds AND 1=2.
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false && string.IsNullOrEmpty(oper_branch)))
                {
                    // The restriction applies only when vip_otherbranch_qty reads "0" or IsVipOnly
                    // is "1"; otherwise sales at any branch are counted.
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(oper_branch))
                        {
                            // A header branch sees sales at the branches it heads and at its own
                            // trade type "1" entry. Any other branch sees sales whose first four
                            // branch characters are in oper_branch.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                whereSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + oper_branch + " or (trade_type = '1' and branch_no =" + oper_branch + ") )");
                            }
                            else
                            {
                                whereSql.Append(" AND left(a.branch_no,4) IN(" + oper_branch + ")");
                            }
                        }
                        else
                        {
                            whereSql.Append(" AND 1=2");
                        }
                    }
                }
            }

            #region 增加品牌权限

            var rightType = default(Domain.Admin.Contract.DataRightType);
            var right = string.Empty;

            // The data grant step runs for every operator, including "1001". CheckDataGrant is
            // called even when useGrant is false, but its results are used only when useGrant is
            // true.
            var useGrant = UsePriceDataAuthorization();
            var hasGrant = CheckDataGrant(currentOperId, out rightType, out right);

            // With authorization in use, an operator without a grant gets AND 1=2 and sees
            // nothing. A grant of a type other than Brand or Cls adds no filter.
            if (useGrant)
            {
                //是否启用了权限管理
                if (hasGrant)
                {
                    if (rightType == Domain.Admin.Contract.DataRightType.Brand)
                    {
                        // When brand_one_level_6bit is "1", item_brand must appear in right
                        // exactly. Otherwise its first one or two characters are matched: if right
                        // lists '01', brand '0123' passes through its first two characters.
                        var oneLevelBrand = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");

                        if (oneLevelBrand == "1")
                        {
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", right);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left(b.item_brand,1) IN({0})) ", right);
                        }
                    }
                    else if (rightType == Domain.Admin.Contract.DataRightType.Cls)
                    {
                        // Class grants match the first one or two characters of item_clsno against
                        // the granted list.
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", right);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }

            #endregion

            // The "WHERE 1=1" prefix lets every appended fragment begin with AND.
            string whereStr = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";
            // The WHERE text goes at {0}, ahead of the GROUP BY.
            var sqlstr = string.Format(sql, whereStr);

            return sqlstr;
        }

        /// <summary>
        /// Produces one SqlParameter per placeholder that GetSqlString emits under the same key
        /// checks. time is the cutoff used when the end date is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParams = new List<SqlParameter>();

            // 销售起始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // If the token converts to null, a fixed early timestamp is used, so the >= filter
                // excludes nothing.
                sqlParams.Add(new SqlParameter("@beginDate", beginDate ?? DateTime.Parse("1900-01-01 00:00:00")));
            }
            // 销售结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                // This far-future fallback is used only when endDate converts to null.
                var endTime = DateTime.Parse("9999-01-01 00:00:00");
                if (endDate.HasValue)
                {
                    // An endDate of yesterday at 00:00 becomes yesterday 23:59:59, so the whole
                    // day is included. An endDate of today or later uses time when it is supplied;
                    // without time, it also runs to 23:59:59 of that day.
                    endTime = DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue ? time.Value : endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                sqlParams.Add(new SqlParameter("@endDate", endTime));
            }
            // 发生门店
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" makes LIKE a prefix match: "01" becomes "01%" and matches "01"
                // or "0102".
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            // 小类编号
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            // 品牌编号
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }

            // 卡序号
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            // 卡号
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            // 卡类型
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            // 业务员
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id key yields an empty string, so the d.sale_id filter then
                // compares against ''.
                var saleId = conditions.ContainsKey("sale_id") ? conditions["sale_id"].ToString() : "";
                sqlParams.Add(new SqlParameter("@sale_id", saleId ?? ""));
            }
            return sqlParams;
        }

        #endregion
    }

    public partial class RptVipSaleRankBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 会员品牌排行类型编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 会员品牌排行类型名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 机构名称
        /// </summary>
        public string branch_name { get; set; }
    }
}
