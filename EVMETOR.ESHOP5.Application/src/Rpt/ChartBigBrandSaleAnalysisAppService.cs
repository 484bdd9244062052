/*
 * Builds the SQL text for a brand sales chart. Each brand row gets a name and its net POS amount,
 * which is sales minus returns over @beginDate to @endDate. The method fills a format template
 * with four slots: item and branch filters inside the sales subquery, an optional having clause,
 * an outer where suffix, and the brand join condition. The date and like parameters are bound
 * elsewhere. Branch access is narrowed from the operator, branch and area login through
 * GetGrantBranch and IsBranchHeader.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;


namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 销售大品牌分析报表应用服务实现
    /// </summary>
    public class ChartBigBrandSaleAnalysisAppService : BaseChartAppService<BaseChartWithNotCategoryDecDTO>
    {

        /// <summary>
        /// SQL语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="isAreaLogin"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder tb = new StringBuilder();
            string having = string.Empty;
            // noZero is optional. When true, the having clause drops brands whose net amount is
            // zero or negative. It also drops brands with no sales, because a NULL sum fails the >
            // 0 test.
            if (conditions.ContainsKey("noZero"))
            {
                bool noZero = conditions["noZero"].ToObject<bool>();
                if (noZero)
                {
                    having = " having(SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)))>0 ";
                }
            }
            // The slots are {0} subquery filters, {1} having, {2} outer where suffix and {3} join
            // condition. The brand table drives a left join, so brands without matching sales
            // still appear with a NULL value unless having removes them.
            tb.Append(@" select t_bd_item_brand.item_brandname as name,SUM(ISNULL(pos_amt,0)-ISNULL(pos_ret_amt,0)) as value
                                        from  t_bd_item_brand  
                                        left join 
                                        (
	                                        select pos_amt,pos_ret_amt,item_brand 
                                            from  t_da_jxc_daysum 
                                            join t_bd_item_info on t_da_jxc_daysum.item_no=t_bd_item_info.item_no
	                                        where oper_date between  @beginDate and @endDate {0}
                                        ) tb1
                                        on  {3} 
                                        where 1=1 {2}
                                        group by t_bd_item_brand.item_brandname {1} ");



            ISysSettingService sysSetSrv = new SysSettingService();
            // With brand_one_level_6bit off, only the first two characters of the item's brand
            // code are matched, so an item brand "010203" rolls up under brand "01". With it on,
            // codes must match exactly.
            bool openOption = sysSetSrv.ShowSysVarId("brand_one_level_6bit");
            string joinStr = "left(tb1.item_brand,2)=t_bd_item_brand.item_brand";
            if (openOption)
            {
                joinStr = "tb1.item_brand=t_bd_item_brand.item_brand";
            }

            StringBuilder selectCon = new StringBuilder();
            StringBuilder whereCon = new StringBuilder();
            // A present item_clsno or item_brand key must hold a string value, because Trim is
            // called on it directly. A blank value adds no filter.
            if (conditions.ContainsKey("item_clsno") && (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())))
            {
                selectCon.Append(" AND t_bd_item_info.item_clsno like @item_clsno");

            }
            if (conditions.ContainsKey("item_brand") && (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim())))
            {
                selectCon.Append(" AND t_bd_item_info.item_brand like @item_brand");
            }

            // Branch numbers are compared on their first four characters. grantBranch is written
            // into the SQL text as it is, not as a parameter.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Operator "1001" gets no branch filter at all.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        if (this.IsBranchHeader(currentBranchNo))
                        {
                            // A header branch sees the branches whose branch_header equals
                            // grantBranch, plus grantBranch itself when its trade_type is '1'.
                            selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", grantBranch);
                        }
                        else
                        {
                            selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4)={0}", grantBranch);
                        }
                    }
                    else
                    {
                        // With no granted branch the subquery returns nothing, so each brand shows
                        // a NULL value, or is dropped when noZero is on.
                        selectCon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin == true)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // An area login at "0000" is limited to the granted list, minus branches
                        // of trade_type '1'.
                        selectCon.AppendFormat(" AND left(t_da_jxc_daysum.branch_no,4) IN({0})", grantBranch);
                        selectCon.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        selectCon.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Without area login at "0000", grantBranch only decides between this
                        // exclusion and 1=2. Its value is not used in the filter.
                        selectCon.Append(" AND left(t_da_jxc_daysum.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        selectCon.Append(" AND 1=2");
                    }
                }
            }

            // tb is filled in a single pass here, so the template's braces must be exactly these
            // four slots.
            string sql = string.Format(tb.ToString(), selectCon, having, whereCon, joinStr);
            return sql;
        }
    }
}
