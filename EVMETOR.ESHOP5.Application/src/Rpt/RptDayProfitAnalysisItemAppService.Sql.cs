/*
 * Builds the T-SQL text for a per-item daily gross-profit report, one row per item, full branch
 * number and date. Each row also carries stock, class, brand, supplier, file prices and average
 * selling price. GetSqlString puts a WHERE clause into the template's single placeholder. That
 * clause is made of the date range, optional filters on branch, brand, class, item, supplier and
 * sale mode, a branch scope and an optional data-permission filter. Cost, profit and margin follow
 * the same sale-mode rules as the class-level report, and GetSumSqlString names the columns to
 * total.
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

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品日利润分析表
    /// </summary>
    public partial class RptDayProfitAnalysisItemAppService : BaseReportAppService<RptDayProfitAnalysisItemDTO> {

        protected override string GetSqlString( Dictionary<string , JToken> conditions , string currentOperId , string currentBranchNo,string currentBranchTradeType, bool isAreaLogin, string currentAreaNo )
        {
            // Grouping uses the full d.branch_no but shows only its first four characters, so
            // sub-branches sharing a prefix give separate rows with the same branch_no. Stock is
            // joined on that prefix and is grouped. item_sup_flag is not grouped: its label comes
            // from max(flag), while cost and profit still use each row's own flag, e.g. sales 100
            // at rate 0.2 give profit 20. avg_sale_price is net amount over net quantity, e.g. 50
            // over 10 units gives 5, or 0 when quantity nets to zero. Prices are looked up per
            // item and four-character branch.
            const string sql = @" select left(d.branch_no,4) as branch_no,dbo.fn_get_branch_name(left(d.branch_no,4)) as branch_name,
                            d.oper_date,d.item_no, max(b.item_subno) as item_subno,b.item_name,isnull(stock_qty,0) as stock_qty ,item_picture=max(b.item_picture),
                            (case isnull(max(d.item_sup_flag),'A') when 'A' then '购销' when 'C' then '联营' else '扣率代销' end) as item_sup_flag,  

                            sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) as so_qty,
                            sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) as so_amt,
                          --  sum(d.avg_cost_amt) as avg_cost_amt,sum(d.avg_profit_amt) as avg_profit_amt,
                          --  (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else sum(d.avg_profit_amt)/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent,

                    sum((case isnull(d.item_sup_flag,'A') 
                    when 'A' then d.avg_cost_amt
                    else (isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*(1-isnull(b.sup_rate,0)) end )) as avg_cost_amt,---销售成本 
                    
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))  as avg_profit_amt,  ---毛利 

                    (case sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) when 0 then 0 else  
                    sum((case isnull(d.item_sup_flag,'A') when 'A' then d.avg_profit_amt 
                    else ( isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0))*isnull(b.sup_rate,0)  end ))/sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) end) as avg_percent,

                            dbo.fn_get_branch_price(d.item_no,'sale_price',left(d.branch_no,4)) as sale_price,
                             max(b.item_clsno) as item_clsno,
                             dbo.fn_get_cls_name(max(b.item_clsno)) as item_clsname,
                             max(b.item_brand) as item_brand,
                             dbo.fn_get_brand_name(max(b.item_brand)) as item_brandname,
                             max(b.main_supcust) as supcust_no,
                             dbo.fn_get_sup_name(max(b.main_supcust),'S') as supcust_name,
                             dbo.fn_get_branch_price(d.item_no,'price',left(d.branch_no,4)) as price,
                             (case sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) when 0 then 0 else sum(isnull(d.so_amt,0)+isnull(d.pos_amt,0)-isnull(d.pos_ret_amt,0)) / sum(isnull(d.so_qty,0)+isnull(d.pos_qty,0)+isnull(d.pos_send_qty,0)-isnull(d.pos_ret_qty,0)) end) as avg_sale_price
                    from t_da_jxc_daysum d 
                    left join t_bd_item_info b on  b.item_no=d.item_no 
                    left outer join t_im_branch_stock on d.item_no=t_im_branch_stock.item_no 
                            and left(d.branch_no,4)=t_im_branch_stock.branch_no 
                    {0}
                    group by d.item_no,b.item_name,d.branch_no,stock_qty,d.oper_date 
                ";
            var whereSql = new StringBuilder();
            // The executing code must bind @beginDate and @endDate. Rows without any sale, POS,
            // delivery or return quantity are dropped.
            whereSql.Append(" where d.oper_date between @beginDate and @endDate ");
            whereSql.Append(" AND (d.so_qty<>0 or  d.pos_qty<>0 or d.pos_send_qty<>0 or d.pos_ret_qty<>0)");
            // Each optional filter is added only when its key exists and its trimmed value is not
            // blank. The value is bound through the matching named parameter.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty( conditions["branch_no"].ToObject<string>().Trim() ))
            {
                whereSql.Append("AND d.branch_no like @branch_no");
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty( conditions["item_brand"].ToObject<string>().Trim() ))
            {
                whereSql.Append(" AND b.item_brand LIKE @item_brand");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty( conditions["item_clsno"].ToObject<string>().Trim() ))
            {
                whereSql.Append(" AND b.item_clsno LIKE @item_clsno");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty( conditions["item_no"].ToObject<string>().Trim() ))
            {
                whereSql.Append(" AND d.item_no LIKE @item_no");
            }
            if (conditions.ContainsKey("supply") && !string.IsNullOrEmpty( conditions["supply"].ToObject<string>().Trim() ))
            {
                // The supply condition is matched against the item's main supplier code.
                whereSql.Append(" AND b.main_supcust LIKE @supply");
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // This is an exact match on the raw flag column, not on the translated label.
                whereSql.Append(" AND d.item_sup_flag = @sale_way");
            }

            // branchNoStr is spliced into the SQL verbatim: as one value in the equality and
            // header tests, and as an IN list for area login. Operator "1001" gets no branch
            // scope.
            string branchNoStr = GetGrantBranch( currentOperId , currentBranchNo , isAreaLogin , currentAreaNo , true );
            if (currentOperId != "1001")
            {
                // An empty grant adds 1=2, so nothing is returned. For a header branch, the
                // four-character prefix must be a branch headed by the grant or the trade_type '1'
                // branch equal to it; otherwise the exact branch must match.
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
                    // Only non-emptiness of branchNoStr matters here. Prefixes of branches with a
                    // header other than '0000', or with trade_type '1', are excluded.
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
            // Any stored value other than "0" enables product data permission.
            bool isUsePriceDataAuthorization = IsUsePriceDataAuthorization != "0" ? true : false;
            //数据权限设置
            DataRightType dtrType;
            string grantGoods;
            // The check always runs, but its outcome only matters when permission is on. With
            // permission on, a failed check gives 1=2.
            bool GrantResult = grantService.CheckDataGrant( currentOperId , out dtrType , out grantGoods );
            string strPar;
            //使用数据权限
            if (isUsePriceDataAuthorization)
            {
                if (GrantResult)
                {
                    // grantGoods is spliced into IN lists. With brand_one_level_6bit "1", the
                    // whole brand must match. Otherwise a one- or two-character brand prefix must
                    // be listed, e.g. "0312" passes "03". Class rights test item_clsno prefixes
                    // the same way; other right types add no filter.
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
            // The template has one placeholder, so no class length is read and rdoClsLen is not
            // required.
            string tmpStr = string.Format( sql , whereSql );
            return tmpStr;
        }

        protected override string GetSumSqlString()
        {
            // These are the output aliases of GetSqlString. avg_percent, prices, stock and text
            // columns are left out of the totals.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt";
        }

    }
}
