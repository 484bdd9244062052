/*
 * Builds the T-SQL text for a delivery profit report. It totals inbound and outbound quantities,
 * amounts, cost, profit and profit rate from the daily summary rows, grouped by branch and item
 * class. GetSqlString fixes a SELECT template with a {0} slot and collects WHERE fragments in a
 * StringBuilder: the join conditions, optional filters from the conditions dictionary, a branch
 * scope for the logged-in operator, and a data-authorization filter. The fragments follow "WHERE
 * 1=1" and fill the slot. Filter values are referenced as named parameters, while the branch
 * numbers and grant lists are written into the text itself.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class RptDeliveryProfitClassAppService : BaseReportAppService<RptDeliveryProfitClassDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This template goes through string.Format, so it must hold no braces other than {0},
            // or Format throws. Inbound figures add the di and mi columns, outbound figures add mo
            // and do, and cost is quantity times the row's cost_price. The CASE returns 0 instead
            // of dividing by a zero amount. For example, an amount of 200 and a cost of 150 give a
            // profit of 50 and a rate of 0.25. HAVING drops groups whose inbound and outbound
            // quantity sums are both 0.
            string sqlData = @" 
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        t_bd_item_info.item_clsno ,
        item_clsname = ( SELECT item_clsname FROM t_bd_item_cls WHERE  t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) ,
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
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty )* t_da_jxc_daysum.cost_price))/SUM(do_amt + mo_amt)
          END ) AS mo_costrate
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name,
		 t_bd_item_info.item_clsno
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";

            // These two join conditions are always appended, so the builder is never empty and the
            // query always gets a WHERE clause.
            StringBuilder sWhereData = new StringBuilder();
            sWhereData.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            sWhereData.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");

            // A filter is added only when its key exists and its value is not blank after
            // trimming. The text names a parameter such as @beginDate, so a parameter of that name
            // must be bound when the query runs.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sWhereData.Append(" AND t_da_jxc_daysum.oper_date >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sWhereData.Append(" AND t_da_jxc_daysum.oper_date <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // LIKE takes the parameter value as its pattern, so it acts as an equality test
                // unless the value contains wildcards.
                sWhereData.Append(" AND t_da_jxc_daysum.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sWhereData.Append(" AND t_da_jxc_daysum.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sWhereData.Append(" AND t_bd_item_info.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sWhereData.Append(" AND t_bd_item_info.item_brand LIKE @item_brand");
            }

            // This is computed up front but used only in the area-login case.
            string maStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Single quotes are doubled so the branch number can sit inside the quoted literals
            // below; null becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Operator "1001" gets no branch scope. Every other operator gets exactly one of four
            // cases, and area login is tested first, so it applies even when the branch is "0000".
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // Only the first four characters of each summary row's branch number are
                    // compared with the GetGrantBranch list.
                    sWhereData.Append(" AND left(t_da_jxc_daysum.branch_no,4) IN(" + maStr + ") ");
                }
                else if (currentBranchNo == "0000")
                {
                    // 总部
                    sWhereData.Append("  and t_bd_branch_info.branch_header='0000'  ");
                }
                else if (IsBranchHeader(currentBranchNo)) //2013-03-04 加门店抬头
                {
                    // This keeps rows whose branch prefix names a branch headed by the current
                    // branch, or names the current branch itself when its trade_type is '1'.
                    sWhereData.Append(" and left(t_da_jxc_daysum.branch_no,4) in (select branch_no from t_bd_branch_info where branch_header='"
                        + safeBranchNo + "' or ( trade_type='1' and branch_no='"
                        + safeBranchNo + "')) ");
                }
                else
                {
                    //门店自己
                    sWhereData.Append(" and left(t_da_jxc_daysum.branch_no,4) = '" + safeBranchNo + "' ");
                }
            }

            // 基于数据授权控制的语句
            DataRightType rightType = default(DataRightType);
            string dataGrantInState = null;
            // The grant check below runs even when authorization is off, and its results are then
            // ignored.
            bool usePriceDataAuth = this.UsePriceDataAuthorization();
            //授权启用，有授权数据且不是超级管理员
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out rightType, out dataGrantInState);

            // 启用授权,且是授权用户（非超级管理员）

            if (usePriceDataAuth)
            {
                if (hasDataGrant)
                {
                    // 授权商品品牌
                    if (rightType == DataRightType.Brand)
                    {
                        // 品牌级别判断，一级两位，二级四位,配置参数为是否六位
                        string brandLevelBit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // The value "1" matches brand codes whole. Any other value compares the
                        // first two or the first one characters, so brand "0312" passes if '03' or
                        // '0' is in the list.
                        if (brandLevelBit == "1")
                        { //六位
                            sWhereData.AppendFormat(" AND (t_bd_item_info.item_brand IN({0})) ", dataGrantInState);
                        }
                        else
                        {
                            sWhereData.AppendFormat(" AND (left(t_bd_item_info.item_brand,2) IN({0}) OR "
                                + " left(t_bd_item_info.item_brand,1) IN({0})) ", dataGrantInState);
                        }
                    }
                    else if (rightType == DataRightType.Category) // 商品类型授权
                    {
                        // A right type that is neither brand nor category adds no grant filter.
                        sWhereData.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR "
                            + "left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantInState);
                    }
                }
                else
                {
                    // With authorization on but no grant, 1=2 makes the query return no rows.
                    sWhereData.Append(" AND 1=2");
                }
            }

            string sWhereString = sWhereData.Length > 0 ? string.Format(" WHERE 1=1 {0}", sWhereData.ToString()) : "";
            string sqlString = string.Format(sqlData, sWhereString);
            return sqlString;

        }


    }
}
