/*
 * Builds the SQL text for a delivery profit report that is grouped by branch and brand, using
 * daily stock summary rows joined to item and branch data. GetSqlString puts a WHERE clause into
 * the {0} placeholder of a fixed SELECT template. That clause is built from the request
 * conditions, the caller's branch scope and the operator's data rights. Filters taken from
 * conditions appear only as named parameters such as @beginDate, so whoever runs the text must
 * supply those values. Branch numbers and granted lists are written directly into the text.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using Newtonsoft.Json.Linq;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Application.Core;
    using System;
    using System.Collections.Generic;
    using System.Data.SqlClient;
    using System.Text;

    /// <summary>
    /// 统调单/统配单品牌统计
    /// </summary>
    public partial class RptDeliveryProfitBrandAppService : BaseReportAppService<RptDeliveryProfitBrandDTO>
    {
        /// <summary>
        /// 根据传进来的参数获取sql
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The FROM list uses comma joins with no ON clauses, so the join predicates are the
            // first two lines added to the builder below. Inbound figures add di to mi, and
            // outbound figures add mo to do. A rate is profit divided by amount, and an amount sum
            // of 0 yields 0. For example, an inbound amount of 200 with a cost of 150 gives a
            // profit of 50 and a rate of 0.25. HAVING drops any group whose inbound and outbound
            // quantity sums are both zero.
            string sql = @" 
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        t_bd_item_info.item_brand ,
        item_brandname = ( SELECT   item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = t_bd_item_info.item_brand) ,
        SUM(di_qty + mi_qty) AS mi_qty ,
        SUM(di_amt + mi_amt) AS mi_amt ,
        SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costamt ,
        SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costprofit ,
        ( CASE SUM(di_amt + mi_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price))/SUM(di_amt + mi_amt)
          END ) AS mi_costrate ,
        SUM(mo_qty + do_qty) AS mo_qty ,
        SUM(mo_amt + do_amt) AS mo_amt ,
        SUM(( mo_qty + do_qty ) * t_da_jxc_daysum.cost_price) AS mo_costamt ,
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price)) / SUM(do_amt + mo_amt)
          END ) AS mo_costrate
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name,
		 t_bd_item_info.item_brand
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";

            // The two join predicates are always added first, so the builder is never empty and
            // the WHERE clause is always emitted.
            StringBuilder sb = new StringBuilder();
            sb.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            sb.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");
            // A condition adds a filter only when its key exists and its trimmed text is
            // non-empty, so a value of only spaces adds nothing.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            // These four filters use LIKE, so wildcard characters in the supplied values act as
            // patterns rather than literals.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_da_jxc_daysum.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_da_jxc_daysum.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sb.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            // The granted branch list is used only on the area-login path below, where it goes
            // into an IN list as written.
            string grantedBranchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can sit inside the quoted SQL
            // literals built below; a null branch number stays null.
            string safeBranchNo = currentBranchNo == null ? null : currentBranchNo.Replace("'", "''");

            // Operator 1001 gets no branch scoping and sees every branch.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Branch scope compares the first four characters of the summary branch
                    // number, so every branch sharing that four-character prefix matches.
                    sb.Append(" AND left(t_da_jxc_daysum.branch_no,4) IN(" + grantedBranchNo + ") ");
                }
                else if (currentBranchNo == "0000")
                {
                    // Branch 0000 limits rows to branches whose branch_header is 0000.
                    sb.Append("  and t_bd_branch_info.branch_header='0000'  ");
                }
                else if (IsBranchHeader(currentBranchNo))
                {
                    // A header branch sees rows whose four-character prefix is a branch it heads,
                    // or is its own number when its trade_type is 1.
                    sb.Append(" and left(t_da_jxc_daysum.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='" + safeBranchNo + "' or ( trade_type='1' and branch_no='" + safeBranchNo + "')) ");
                }
                else
                {
                    // Any other branch sees only rows whose four-character prefix equals its own
                    // number.
                    sb.Append(" and left(t_da_jxc_daysum.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            DataRightType data_type;
            string data;
            // Data-right filtering applies only when price data authorization is switched on.
            // CheckDataGrant supplies the right type and the list text that goes into the IN
            // clauses.
            bool iswithpricedata = UsePriceDataAuthorization();
            bool hasDataGrant = CheckDataGrant(currentOperId, out data_type, out data);
            /** 
           1、DataRight:商品数据权限、门店数据权限
           2、商品数据权限为分类权限时，除了根据用户IDdata_rights进行数据过滤，还要根据接口isUsePricingType过滤：
              1）若为定价分类：根据（左2位分类号<=最低分类 or 左1位分类号<=最低分类）过滤；
              2）若为核算分类：根据（左2位分类号<=最低分类 or 左1位分类号<=最低分类）
           3、商品数据权限为品牌权限：
              1）根据dat_rights过滤时若启用6位分类：根据商品详情表的品牌号过滤；
              2）品牌一级分类活左一位与登录用户上的数据权限过滤
              3）若未启用6位分类：（左2位品牌号<=最低品牌 or 左1位品牌号<=最低品牌）过滤      
           */
            if (iswithpricedata)
            {
                if (hasDataGrant)
                {
                    // Other right types add no item filter here.
                    if (data_type == DataRightType.商品品牌权限)
                    {
                        //品牌权限根据systemsub的brand_one_level_6bit
                        string brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // When brand_one_level_6bit is "1", the item brand must match a listed
                        // value exactly. Otherwise, either its first two or its first one
                        // character must be in the list. For example, the value '12' matches brand
                        // 12345 through its first two characters.
                        if (brand_one_level_6bit == "1")
                        {
                            sb.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", data);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR  left(t_bd_item_info.item_brand,1) IN({0})) ", data);
                        }
                    }
                    else if (data_type == DataRightType.定价分类 || data_type == DataRightType.核算分类)
                    {
                        //商品分类权限读取typeofcost字段，为定价分类以及核算分类时，根据分类过滤
                        sb.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR left(t_bd_item_info.item_clsno,1) IN({0})) ", data);
                    }
                }
                else
                {
                    //有价格权限无查询数据权限，不显示数据
                    sb.Append(" AND 1=2");
                }

            }

            // This is always true because the join predicates come first, and "1=1" lets every
            // appended fragment begin with AND.
            string wherestr = sb.Length > 0 ? string.Format(" WHERE 1=1 {0}", sb.ToString()) : "";

            // string.Format only fills {0}, so the template must not contain other braces.
            string sqlStr = string.Format(sql, wherestr);

            return sqlStr;
        }

    }
}
