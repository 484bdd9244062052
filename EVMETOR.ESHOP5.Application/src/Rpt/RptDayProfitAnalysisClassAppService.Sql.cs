/*
 * Builds the T-SQL text for a daily gross-profit report grouped by branch, item-class prefix, sale
 * mode and date. GetSqlString fills a fixed SELECT template. Placeholder {0} gets the class-prefix
 * length from the conditions, and {1} gets a WHERE clause built step by step. That clause combines
 * the date range and a nonzero-movement test, optional user filters, a branch scope chosen from
 * the operator and login branch, and an optional brand or class data-permission filter.
 * GetSumSqlString lists the totals over the template's output aliases.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using System.Text;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt {
    /// <summary>
    /// 日利润分析表
    /// </summary>
    public partial class RptDayProfitAnalysisClassAppService : BaseReportAppService<RptDayProfitAnalysisClassDTO> {

        protected override string GetSqlString( Dictionary<string , JToken> conditions , string currentOperId , string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo )
        {
            // Net quantity is so_qty + pos_qty + pos_send_qty − pos_ret_qty, e.g. 5+10+2−3 = 14.
            // For flag 'A' or null, cost and profit come from the stored daily values. For any
            // other flag, both are derived from net sales and sup_rate, e.g. sales 100 at rate 0.2
            // give cost 80 and profit 20. avg_percent is summed profit over summed sales, or 0
            // when sales net to zero.
            const string sql = @"select d.branch_no,i.branch_name,left(b.item_clsno,{0}) as  item_clsno, 
                            dbo.fn_get_cls_name(left(b.item_clsno,{0})) as item_clsname,
                            i.branch_clsno,
                            ( select top 1 branch_clsname from t_bd_branch_area where i.branch_clsno = t_bd_branch_area.branch_clsno) as branch_clsname, 
                            (case isnull(d.item_sup_flag,'A') when 'A' then '购销' when 'C' then '联营' else '扣率代销' end) as item_sup_flag, 
                            d.oper_date,
                        sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as so_qty,
                        sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as so_amt,
                     --   sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                     --   (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
                      
                    sum((case isnull(d.item_sup_flag,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent
               
from t_da_jxc_daysum d left join t_bd_branch_info i on d.branch_no=i.branch_no
                        left join t_bd_item_info b on  b.item_no=d.item_no 
                    {1} 
                     GROUP BY d.branch_no,
                                  i.branch_name,
                                  left(b.item_clsno,{0}),
                                 i.branch_clsno,
                                  isnull(d.item_sup_flag,'A'),d.oper_date";
            var whereSql = new StringBuilder();
            // The period bounds are named parameters, so the executing code must bind @beginDate
            // and @endDate. Rows with no sale, POS, delivery or return quantity are dropped.
            whereSql.Append(" where d.oper_date between @beginDate and @endDate ");
            whereSql.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0)");
            // Each optional filter is added only when its key exists and its trimmed value is not
            // blank. The value itself is bound through the named parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty( conditions["branch_no"].ToObject<string>().Trim() ))
            {
                whereSql.Append("AND d.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty( conditions["item_clsno"].ToObject<string>().Trim() ))
            {
                whereSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // This is an exact match on the raw flag column, not on the translated label shown
                // in the output.
                whereSql.Append(" AND d.item_sup_flag = @sale_way");
            }

            // branchNoStr is spliced into the SQL text as-is. It acts as a single value in the
            // equality and header tests and as an IN list for area login. Operator "1001" skips
            // branch scoping entirely.
            string branchNoStr = GetGrantBranch( currentOperId , currentBranchNo , isAreaLogin , currentAreaNo , true );
            if (currentOperId != "1001")
            {
                // An empty grant gives 1=2, which returns no rows. When IsBranchHeader is true,
                // the four-character prefix must be a branch headed by the grant or the trade_type
                // '1' branch equal to it; otherwise only the exact branch is kept.
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty( branchNoStr ))
                    {
                        if (IsBranchHeader( currentBranchNo ))
                        {
                            whereSql.Append( " AND left(d.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNoStr + " or (trade_type = '1' and branch_no =" + branchNoStr + ") )" );
                        }
                        else
                        {
                            whereSql.AppendFormat( " AND d.branch_no={0}" , branchNoStr );
                        }
                    }
                    else
                    {
                        whereSql.Append( " AND 1=2" );
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty( branchNoStr ))
                    {
                        whereSql.AppendFormat( " AND d.branch_no IN({0})" , branchNoStr );
                        whereSql.Append(
                            " AND left(d.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )" );
                    }
                    else
                    {
                        whereSql.Append( " AND 1=2" );
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Here branchNoStr only has to be non-empty; its value is not used. Prefixes
                    // of branches with a header other than '0000', or with trade_type '1', are
                    // excluded.
                    if (!string.IsNullOrEmpty( branchNoStr ))
                    {
                        whereSql.Append(
                            " AND left(d.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )" );
                    }
                    else
                    {
                        whereSql.Append( " AND 1=2" );
                    }
                }
            }
            //品牌权限
            OperGrantService grantService = new OperGrantService();
            //数据权限设置
            //是否使用数据权限
            ISysSettingService sysSetSrv = new SysSettingService();
            //得到是否启用商品数据权限
            string IsUsePriceDataAuthorization = sysSetSrv.GetSystemValByVarId( "isUsePriceDataAuthorization" , "0" );
            // Any stored value other than "0" turns product data permission on.
            bool isUsePriceDataAuthorization = IsUsePriceDataAuthorization != "0" ? true : false;
            //数据权限设置
            DataRightType dtrType;
            string grantGoods;
            // The grant check runs whatever the setting is, but its result is used only when
            // permission is on. With permission on, a failed check adds 1=2.
            bool GrantResult = grantService.CheckDataGrant( currentOperId , out dtrType , out grantGoods );
            string strPar;
            //使用数据权限
            if (isUsePriceDataAuthorization)
            {
                if (GrantResult)
                {
                    // grantGoods is spliced into IN lists. With brand_one_level_6bit "1", the
                    // whole brand code must match. Otherwise the first two or first one characters
                    // of item_brand are tested, e.g. brand "0312" passes a grant of "03". Class
                    // grants apply the same prefix test to item_clsno, and any other right type
                    // adds nothing.
                    if (dtrType == DataRightType.Brand)
                    {
                        strPar = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        if (strPar == "1")
                        {
                            whereSql.AppendFormat(" AND (b.item_brand IN({0})) ", grantGoods);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND (left(b.item_brand,2) IN({0}) OR  left( b.item_brand,1) IN({0})) ", grantGoods);
                        }
                    }
                    else if (dtrType == DataRightType.Class)
                    {
                        whereSql.AppendFormat(" AND (left(b.item_clsno,2) IN({0}) OR left(b.item_clsno,1) IN({0})) ", grantGoods);
                    }
                }
                else
                {
                    whereSql.Append(" AND 1=2");
                }
            }
            int clsLen;
            // A missing rdoClsLen key throws. A value that fails to parse leaves clsLen at 0, and
            // LEFT(...,0) yields an empty string, which merges all classes into one group. With
            // "4", code "010203" groups under "0102".
            int.TryParse( conditions["rdoClsLen"].ToObject<string>().Trim() , out clsLen );
            string tmpStr = string.Format( sql , clsLen , whereSql );
            return tmpStr;
        }

        protected override string GetSumSqlString()
        {
            // The names match GetSqlString's aliases. avg_percent and the text columns are not
            // summed.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

    }
}
