/*
 * Builds the T-SQL text for a per-item delivery profit report. Each row joins daily summary rows
 * to item and branch data and totals inbound and outbound quantities, amounts, cost at the row's
 * cost_price, profit and profit rate for one branch and item. GetSqlString fills the {0} slot of a
 * SELECT template with a WHERE clause. That clause combines the join conditions, optional
 * parameterized filters from the conditions dictionary, a branch scope chosen from the login, and
 * a filter from price data authorization. Descriptive columns such as class, supplier, brand and
 * the six pro_code names come from correlated subqueries rather than joins.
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
    public partial class RptDeliveryProfitItemAppService : BaseReportAppService<RptDeliveryProfitItemDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions,
            string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // There must be no braces other than {0} here, because string.Format would reject
            // them. item_picture uses MAX because it is not in GROUP BY. Every other plain item
            // column is grouped, so there is one row per branch and item. The name subqueries must
            // return at most one row each, or SQL Server raises an error. The supplier lookup only
            // considers rows flagged 'S'. Each pro_codeN is turned into its code_name from
            // t_bd_base_code with type_no 'SN'. When nothing matches, the column is NULL. The CASE
            // returns 0 for a zero amount total; for example, an amount of 80 and a cost of 60
            // give a rate of 0.25. HAVING removes items with no inbound and no outbound quantity.
            string sqlData = @" 
SELECT  t_da_jxc_daysum.branch_no ,
        t_bd_branch_info.branch_name ,
        t_da_jxc_daysum.item_no ,
        t_bd_item_info.item_subno ,item_picture=max( t_bd_item_info.item_picture),
        t_bd_item_info.item_name ,
        t_bd_item_info.item_size ,
        t_bd_item_info.unit_no ,
        SUM(di_qty + mi_qty) AS mi_qty ,
        SUM(di_amt + mi_amt) AS mi_amt ,
        SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costamt ,
        SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) AS mi_costprofit ,
        ( CASE SUM(di_amt + mi_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(di_amt + mi_amt) - SUM(( di_qty + mi_qty ) * t_da_jxc_daysum.cost_price) ) / SUM(di_amt + mi_amt)
          END ) AS mi_costrate ,
        SUM(mo_qty + do_qty) AS mo_qty ,
        SUM(mo_amt + do_amt) AS mo_amt ,
        SUM(( mo_qty + do_qty ) * t_da_jxc_daysum.cost_price) AS mo_costamt ,
        SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price) AS mo_costprofit ,
        ( CASE SUM(do_amt + mo_amt)
            WHEN 0 THEN 0
            ELSE ( SUM(do_amt + mo_amt) - SUM(( do_qty + mo_qty ) * t_da_jxc_daysum.cost_price) )/ SUM(do_amt + mo_amt)
          END ) AS mo_costrate ,
        t_bd_item_info.item_clsno ,
        item_clsname = ( SELECT item_clsname FROM t_bd_item_cls WHERE t_bd_item_cls.item_clsno = t_bd_item_info.item_clsno) ,
        t_bd_item_info.main_supcust ,
        sup_name = ( SELECT sup_name FROM t_bd_supcust_info WHERE  supcust_flag = 'S' AND t_bd_supcust_info.supcust_no = t_bd_item_info.main_supcust) ,
        t_bd_item_info.item_brand ,
        item_brandname = ( SELECT item_brandname FROM t_bd_item_brand WHERE t_bd_item_brand.item_brand = t_bd_item_info.item_brand),
        (select code_name from dbo.t_bd_base_code where type_no = 'S1' and code_id=t_bd_item_info.pro_code1) as pro_code1,
        (select code_name from dbo.t_bd_base_code where type_no = 'S2' and code_id=t_bd_item_info.pro_code2) as pro_code2,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S3' and code_id=t_bd_item_info.pro_code3) as pro_code3,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S4' and code_id=t_bd_item_info.pro_code4) as pro_code4,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S5' and code_id=t_bd_item_info.pro_code5) as pro_code5,  
        (select code_name from dbo.t_bd_base_code where type_no = 'S6' and code_id=t_bd_item_info.pro_code6) as pro_code6
FROM    t_da_jxc_daysum ,
        t_bd_item_info ,
        t_bd_branch_info
{0}
GROUP BY t_da_jxc_daysum.branch_no,
         t_bd_branch_info.branch_name,
		 t_da_jxc_daysum.item_no,
		 t_bd_item_info.item_subno,
		 t_bd_item_info.item_name, 
         t_bd_item_info.item_size,
         t_bd_item_info.unit_no,
		 t_bd_item_info.item_clsno,
		 t_bd_item_info.main_supcust,
         t_bd_item_info.item_brand,
         t_bd_item_info.pro_code1, 
         t_bd_item_info.pro_code2, 
         t_bd_item_info.pro_code3, 
         t_bd_item_info.pro_code4, 
         t_bd_item_info.pro_code5, 
         t_bd_item_info.pro_code6        
Having  sum(di_qty + mi_qty ) <> 0 OR sum(mo_qty + do_qty) <> 0";

            // These joins are appended unconditionally, so the builder is never empty and a WHERE
            // clause is always produced.
            StringBuilder sWhereData = new StringBuilder();
            sWhereData.Append(" AND t_da_jxc_daysum.item_no = t_bd_item_info.item_no");
            sWhereData.Append(" AND t_da_jxc_daysum.branch_no = t_bd_branch_info.branch_no");

            // Each filter appears only when its key exists and the trimmed value is non-empty. The
            // named parameter, for example @endDate, has to be supplied with the command.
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
                // Because this is a LIKE, a value without wildcards matches only that exact branch
                // number.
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

            // This list is only needed in the area-login case below.
            string maStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Doubling single quotes lets the branch number be placed inside the SQL string
            // literals below; a null branch becomes an empty string.
            string safeBranchNo = (currentBranchNo ?? string.Empty).Replace("'", "''");
            // Operator "1001" skips branch scoping. For anyone else, area login is checked before
            // the "0000" case, so an area login never reaches it.
            if (currentOperId != "1001")
            {
                if (isAreaLogin)
                {
                    // The first four characters of the summary row's branch number must appear in
                    // the GetGrantBranch list.
                    sWhereData.Append(" AND left(t_da_jxc_daysum.branch_no,4) IN(" + maStr + ") ");
                }
                else if (currentBranchNo == "0000")
                {
                    // 总部
                    sWhereData.Append("  and t_bd_branch_info.branch_header='0000'  ");
                }
                else if (IsBranchHeader(currentBranchNo)) //2013-03-04 加门店抬头
                {
                    // This allows branches whose header is the current branch, plus the current
                    // branch itself when its trade_type is '1'; only the first four characters are
                    // compared.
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
            // CheckDataGrant is called regardless; its outputs matter only when this setting is
            // on.
            bool usePriceDataAuth = this.UsePriceDataAuthorization();
            //授权启用，有授权数据且不是超级管理员
            bool hasDataGrant = this.CheckDataGrant(currentOperId, out rightType, out dataGrantInState);

            // 启用授权,且是授权用户（非超级管理员）

            if (usePriceDataAuth)
            {
                // When authorization is off, none of this adds any filter.
                if (hasDataGrant)
                {
                    // 授权商品品牌
                    if (rightType == DataRightType.Brand)
                    {
                        // 品牌级别判断，一级两位，二级四位,配置参数为是否六位
                        string brandLevelBit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With "1", whole brand codes are matched against the grant list.
                        // Otherwise the first two or the first one characters are matched, so
                        // brand "0512" is allowed by '05' or '0'.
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
                        // Class numbers are matched the same way. A right type other than brand or
                        // category leaves the query unfiltered here.
                        sWhereData.AppendFormat(" AND (left(t_bd_item_info.item_clsno,2) IN({0}) OR "
                            + "left(t_bd_item_info.item_clsno,1) IN({0})) ", dataGrantInState);
                    }
                }
                else
                {
                    // This always-false condition empties the result when authorization is on and
                    // the operator has no grant.
                    sWhereData.Append(" AND 1=2");
                }
            }

            // The "1=1" lets every fragment start with AND.
            string sWhereString = sWhereData.Length > 0 ? string.Format(" WHERE 1=1 {0}", sWhereData.ToString()) : "";
            string sqlString = string.Format(sqlData, sWhereString);
            return sqlString;

        }

    }

}
