/*
 * Builds the query for a summary of the contracted items in t_rm_tend_vip_info, with one row per
 * card, item, price, amount and member-branch combination showing quantities granted, used and
 * left. GetSqlString fills the {0} slot, which sits before GROUP BY, with filters from the
 * request, the login values and the data-authorization settings. GetParams binds the @card_id,
 * @branch_no, @item_no and @sale_id values those filters reference; this report has no date
 * filter. GetSumSqlString totals the aggregated columns, and RptVipTendSumQueryItemDTO holds a
 * row.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 储值卡消耗明细表签约项目APP
    /// </summary>
    public partial class RptVipTendSumQueryItemAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptVipTendSumQueryItemDTO>
    {
        /// <summary>
        /// Sets the VipSettingService that GetSqlString uses for card-type scoping; it must exist
        /// before the non-sale_flag path runs.
        /// </summary>
        public RptVipTendSumQueryItemAppService()
        {
            _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }
        protected override string GetSqlString(System.Collections.Generic.Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions,
            string currentOperId,
            string currentBranchNo,
            string currentBranchTradeType,
            bool isAreaLogin,
            string currentAreaNo)
        {
            // leave_qty is SUM(limit_qty - real_qty) per group. For example, rows of 10 granted
            // with 3 used and 5 granted with 5 used give limit 15, real 8, leave 7. Item number
            // '0000' gets a fixed label instead of the item name. item_picture uses max() because
            // it is not a GROUP BY key. All joins are LEFT, so contract rows without a member,
            // branch or item still appear unless a filter tests those columns. d is the member's
            // home branch.
            string sql = @"
SELECT  a.card_id ,
        dbo.fn_getName_Tel_Show('0',b.Vip_Name ) as vip_name,
        a.card_no ,
        a.item_no ,item_picture=max(c.item_picture),
        b.branch_no ,
        d.branch_name ,
        limit_qty = SUM(a.limit_qty) ,
        real_qty = SUM(a.real_qty) ,
        SUM(a.limit_qty - a.real_qty) AS leave_qty ,
        a.sale_price ,
        a.limit_amt ,
        a.comments ,
        c.unit_no ,
        c.item_size ,
        ( CASE a.item_no WHEN '0000' THEN '储值卡' ELSE c.item_name END ) AS item_name
FROM    t_rm_tend_vip_info a
        LEFT JOIN t_rm_vip_info b ON a.card_id = b.card_id
        LEFT JOIN t_bd_branch_info d ON d.branch_no = b.branch_no
        LEFT JOIN t_bd_item_info c ON a.item_no = c.item_no
{0}
GROUP BY a.card_id ,
        a.card_no ,
        b.Vip_Name ,
        a.item_no ,
        a.sale_price ,
        a.limit_amt ,
        a.comments ,
        c.unit_no ,
        c.item_size ,
        c.item_name ,
        b.branch_no ,
        d.branch_name";
            // Fragments start with AND for the WHERE 1=1 prefix; because {0} precedes GROUP BY,
            // they filter rows before aggregation.
            StringBuilder whereStrBuilder = new StringBuilder();
            //若卡号存在,按卡号查询
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.card_id LIKE @card_id");
            }
            //若门店存在,按门店查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Tests the member's home branch b.branch_no, as a prefix match through the % that
                // GetParams appends.
                whereStrBuilder.Append(" AND b.branch_no LIKE @branch_no");
            }
            //若项目编码存在,按项目编码查询
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                whereStrBuilder.Append(" AND a.item_no LIKE @item_no");
            }
            // Computed before the operator check, so it runs for every request; the result is
            // spliced as-is into IN(...) and = comparisons below.
            string branchNos = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            //若登录不是总部
            if (currentOperId != "1001")
            {
                // sale_flag true replaces all card-type and branch scoping below with a match on
                // the member's saleman, @sale_id.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    whereStrBuilder.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card-type list wins over branch scoping in both login cases
                    // below.
                    string cardMngAreaIDs = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    if (currentBranchNo == "0000" && isAreaLogin != false)
                    {
                        if (!string.IsNullOrEmpty(cardMngAreaIDs))
                        {
                            whereStrBuilder.Append(" and b.card_type in (" + cardMngAreaIDs + ") ");
                        }
                        else if (!string.IsNullOrEmpty(branchNos))
                        {
                            whereStrBuilder.Append(" AND left(d.branch_no,4) IN(" + branchNos + ")");
                        }
                        else
                        {
                            // No card types and no granted branches: 1=2 empties the report.
                            whereStrBuilder.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(cardMngAreaIDs))
                        {
                            whereStrBuilder.Append(" and b.card_type in (" + cardMngAreaIDs + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // Reads IsVipOnly without checking the key, so callers on this path
                            // must send it; "0" additionally admits members of branches whose
                            // isviponly is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereStrBuilder.Append(" AND ( d.isviponly='0' or left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") ) )");
                            }
                            else
                            {
                                whereStrBuilder.Append(" AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNos + " or (trade_type = '1' and branch_no =" + branchNos + ") )");
                            }
                        }
                        else
                        {
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                whereStrBuilder.Append(" AND d.isviponly='0'");
                            }
                            else
                            {
                                // Any other IsVipOnly value requires an isviponly '1' home branch
                                // that is also in branchNos.
                                whereStrBuilder.Append(" AND d.isviponly='1'");
                                whereStrBuilder.Append(" AND d.branch_no IN(" + branchNos + ")");
                            }
                        }
                    }
                }
            }
            //针对有数据权限进行权限过滤
            DataRightType dataRightType = default(DataRightType);
            string rightReference = null;
            bool isOpenGrant = UsePriceDataAuthorization();
            bool isNeedFilter = CheckDataGrant(currentOperId, out dataRightType, out rightReference);
            // When the switch is on and the operator has no grant, 1=2 empties the report. A brand
            // or class grant limits c.item_brand or c.item_clsno, and left-joined rows with no
            // item fail those tests because the columns are NULL.
            if (isOpenGrant) //有开启数据权限
            {
                if (isNeedFilter)//当前操作员有权限设置
                {
                    if (dataRightType == DataRightType.Brand)//有品牌授权
                    {
                        // brand_one_level_6bit "1" means an exact brand match; otherwise a brand
                        // matches when its first one or two characters are in rightReference,
                        // which fills both {0} slots.
                        var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (brand_one_level_6bit == "1")
                        {
                            whereStrBuilder.AppendFormat(" AND (c.item_brand IN({0})) ", rightReference);
                        }
                        else
                        {
                            whereStrBuilder.AppendFormat(" AND (left(c.item_brand,2) IN({0}) OR  left(c.item_brand,1) IN({0})) ", rightReference);
                        }
                    }
                    else if (dataRightType == DataRightType.Class)//有类目授权
                    {
                        whereStrBuilder.AppendFormat(" AND (left(c.item_clsno,2) IN({0}) OR left(c.item_clsno,1) IN({0})) ", rightReference);
                    }
                }
                else//当前操作员无权限设置
                {
                    whereStrBuilder.Append(" AND 1=2");
                }
            }
            // Trade type "1" keeps only members whose home branch is the current branch or is
            // headed by it; members with no branch row have NULL d columns and are excluded.
            if (currentBranchTradeType == "1")
            {
                whereStrBuilder.AppendFormat(" AND (d.branch_header='{0}' or d.branch_no='{0}') ", currentBranchNo);
            }
            // With an empty builder, {0} is empty and GROUP BY follows the joins directly.
            string whereStr = whereStrBuilder.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereStrBuilder.ToString()) : "";
            string strWhere = string.Format(sql, whereStr);
            return strWhere;
        }
        /// <summary>
        /// Totals over the aggregated columns; each name must match an alias in GetSqlString's
        /// select list.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(limit_qty) AS limit_qty,SUM(real_qty) AS real_qty,SUM(leave_qty) AS leave_qty,SUM(limit_amt) AS limit_amt";
        }
        /// <summary>
        /// Binds only the filters GetSqlString can reference; the time argument is not used here.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            //若门店存在,按门店查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each LIKE a prefix match; for example, item_no 10 matches
                // 10, 101 and 10A.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //若项目编码存在,按项目编码查询
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            //若卡号存在,按卡号查询
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            //若按导购查询,传入导购编码
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // Bound whenever sale_flag is true; without a sale_id key it is an empty string.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }
            return sqlParams;
        }

        /// <summary>
        /// Default order keeps each card's items together.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "card_id asc,card_no asc";
        }
    }

    /// <summary>
    /// One summary row: limit_qty, real_qty and leave_qty are sums over the grouped contract rows,
    /// while sale_price, limit_amt and comments come from the group keys.
    /// </summary>
    public class RptVipTendSumQueryItemDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 项目编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 项目名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 次数
        /// </summary>
        public decimal? limit_qty { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 剩余次数
        /// </summary>
        public decimal? leave_qty { get; set; }
        /// <summary>
        /// 价格
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? limit_amt { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 项目性质
        /// </summary>
        public string comments { get; set; }
    }
}
