/*
 * Builds the SQL text for a replenishment-trace report on delivery sheets, one row per item and
 * four-character branch prefix. The first half of a UNION ALL sums branch stock and, for each row,
 * the outstanding quantity on approved DO sheets. The second half lists items outstanding on
 * approved DO sheets for a branch prefix that has no stock row at all. Both halves get the same
 * optional LIKE filters, the same branch-grant filter and the same item data-right filter, so the
 * two sets stay consistent.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    ///     护航报表-配送单查询
    /// </summary>
    public partial class RptReplenishTraceDOAppService : BaseReportAppService<RptReplenishTraceDODTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId,
           string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var sb = new StringBuilder();
            sb.Append(@"               select left(stock.branch_no,4) branch_no,
	                (select branch_name from t_bd_branch_info 
                    where t_bd_branch_info.branch_no = left(stock.branch_no,4)) as branch_name, 
	                stock.item_no , 
                    item.item_name,
                    item.item_subno,
                        (select isnull(sum(DO_d.real_qty - isnull(DO_d.order_qty,0)),0)
                from t_im_sheet_master DO_m , t_im_sheet_detail DO_d   where DO_m.sheet_no = DO_d.sheet_no and DO_m.trans_no = 'DO'
                                and DO_m.approve_flag = '1' and left(stock.branch_no,4) = left(rtrim(DO_m.d_branch_no),4) 
                                and (DO_d.real_qty - isnull(DO_d.order_qty,0) > 0)  and DO_d.item_no = stock.item_no  ) as qs_qty,
                sum(stock_qty) as stock_qty ,
                  (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                and code_id=item.pro_code1) as pro_code1,
                (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                 and code_id=item.pro_code2) as pro_code2,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                and code_id=item.pro_code3) as pro_code3,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                 and code_id=item.pro_code4) as pro_code4,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                 and code_id=item.pro_code5) as pro_code5,  
                (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                and code_id=item.pro_code6) as pro_code6  
                from t_bd_item_info item , t_im_branch_stock stock  
                where len(stock.branch_no) > 4 
                and stock.item_no = item.item_no  
                        ");

            //条件过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A key that is present but blank or only spaces adds no clause, so an empty
                // filter means no restriction. The comparison goes through @branch_no; a value
                // without SQL wildcards makes LIKE act as equality.
                sb.Append(" AND stock.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_clsno LIKE @item_clsno");
            }

            //对当前门店做数据过滤
            string grantBranches = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            //Admin管理员无需自动追加门店条件
            if (currentOperId != "1001")
            {
                //门店登录特殊处理
                if (currentBranchNo != "0000")
                {
                    // For a store login, grantBranches is written into IN(...) in the SQL text as it
                    // stands. An empty grantBranches appends 1=2 so the operator sees no rows rather
                    // than every branch.
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // The grant list is compared with the first four characters of
                        // stock.branch_flag, not of branch_no.
                        sb.AppendFormat(" AND left(stock.branch_flag,4) IN({0})", grantBranches);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // A head-office login that is not an area login gets no branch restriction. An
                    // area login treats grantBranches as an IN list, and an empty grantBranches again returns
                    // nothing.
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranches))
                        {
                            sb.AppendFormat(" AND left(stock.branch_flag,4) IN({0})", grantBranches);
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }

            // CheckDataGrant returns, through its out parameters, which kind of item right applies
            // and the value to filter with. It and the price-authorization switch are read once
            // and serve both halves.
            DataRightType rightType;
            string dataValue;
            var usePrice = UsePriceDataAuthorization();
            var operResults = CheckDataGrant(currentOperId, out rightType, out dataValue);
            //商品档案的数据权限过滤
            if (usePrice)
            {
                if (operResults)
                {
                    if (rightType == DataRightType.BrandInfo)
                    {
                        //商品是否采用六位编码一级12级品牌
                        var oneLevel12Brand =  _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                        // With the setting at 1 the brand must match dataValue exactly; otherwise
                        // a brand passes if its first one or two characters are in dataValue.
                        // Example: a list holding '01' lets brand 0123 through in the second mode
                        // but not the first. dataValue is written into IN(...) as it stands, so it
                        // has to be a ready SQL value list.
                        if(oneLevel12Brand =="1" )   //六位编码，看 item.item_brand
                        {
                            sb.AppendFormat(" AND (item.item_brand IN({0})) ", dataValue);
                        }
                        else  //四位编码 看 left(item.item_brand,1) 和 left(item.item_brand,2)
                        {
                            sb.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", dataValue);
                        }
                       
                    }
                    else if (rightType == DataRightType.ClassInfo)
                    {
                        // Classes match on their first one or two characters in the same way, with
                        // no setting involved.
                        sb.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            // GROUP BY covers the item columns and the branch prefix that the correlated
            // subqueries in the select list refer to. Adding a plain selected column means adding
            // it here too.
            sb.Append(@"  group by stock.item_no ,  
                            left(stock.branch_no,4),  
                            item.item_name,
                            item.item_subno ,
                            item.pro_code1,   --属性1
                            item.pro_code2,   --属性2
                            item.pro_code3,   --属性3
                            item.pro_code4,   --属性4
                            item.pro_code5,   --属性5
                            item.pro_code6 

            ");


            //==========连接another数据

            sb.Append(@" union all 
                       select left(DO_m.d_branch_no,4) branch_no,
                                   (select branch_name from t_bd_branch_info 
                                   where t_bd_branch_info.branch_no = left(DO_m.d_branch_no,4)) as branch_name, 
                                   DO_d.item_no , 
                                   item.item_name,
                                   item.item_subno, 
                                   sum(DO_d.real_qty - isnull(DO_d.order_qty,0)) as qs_qty,
                                   stock_qty=isnull(( select sum(stock_qty) from t_im_branch_stock 
                                   where item_no = DO_d.item_no and branch_no like left(DO_m.d_branch_no,4) + '%' and len(branch_no) >4) ,0), ---配送库存 
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S1' 
                                   and code_id=item.pro_code1) as pro_code1,
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S2'
                                    and code_id=item.pro_code2) as pro_code2,  
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S3' 
                                   and code_id=item.pro_code3) as pro_code3,  
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S4'
                                    and code_id=item.pro_code4) as pro_code4,  
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S5'
                                    and code_id=item.pro_code5) as pro_code5,  
                                   (select code_name from dbo.t_bd_base_code where type_no = 'S6' 
                                   and code_id=item.pro_code6) as pro_code6  
                                   from t_im_sheet_master DO_m , t_im_sheet_detail DO_d ,t_bd_item_info item 
                                   where DO_m.sheet_no = DO_d.sheet_no and DO_m.trans_no = 'DO'
                                   and DO_m.approve_flag = '1' 
                                   and (DO_d.real_qty - isnull(DO_d.order_qty,0)> 0)
                                   and DO_d.item_no = item.item_no  
            ");

            //条件过滤
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same condition keys filter this half, but against the DO sheet's destination
                // branch and the line's item.
                sb.Append(" AND DO_m.d_branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sb.Append(" AND DO_d.item_no LIKE @item_no");
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sb.Append(" AND item.item_clsno LIKE @item_clsno");
            }

            // Drops item and branch-prefix pairs that have any stock row, of any branch_no length,
            // so pairs already listed by the first half are not repeated. A pair whose only stock
            // row has a four-character branch_no is excluded here and not counted by the first
            // half either.
            sb.Append("  and not exists( select * from t_im_branch_stock stock where left(DO_m.d_branch_no,4) = left(stock.branch_no,4) and item.item_no = stock.item_no) ");





            //对当前门店做数据过滤
            //Admin管理员无需自动追加门店条件
            if (currentOperId != "1001")
            {
                //门店登录特殊处理
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranches))
                    {
                        // Same grant rules as the first half, applied to the sheet's branch_flag
                        // instead of the stock row's.
                        sb.AppendFormat(" AND left(DO_m.branch_flag,4) IN({0})", grantBranches);
                    }
                    else
                    {
                        sb.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranches))
                        {
                            sb.AppendFormat(" AND left(DO_m.branch_flag,4) IN({0})", grantBranches);
                        }
                        else
                        {
                            sb.Append(" AND 1=2");
                        }
                    }
                }
            }

            //商品档案的数据权限过滤
            if (usePrice)
            {
                if (operResults)
                {
                    if (rightType == DataRightType.BrandInfo)
                    {
                        // The brand setting is read again here rather than reused from the first
                        // half; both reads use the default 0.
                        if (_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0") == "1")
                        {
                            sb.AppendFormat(" AND (item.item_brand IN({0})) ", dataValue);
                        }
                        else
                        {
                            sb.AppendFormat(" AND (left(item.item_brand,2) IN({0}) OR  left(item.item_brand,1) IN({0})) ", dataValue);
                        }
                    }
                    else if (rightType == DataRightType.ClassInfo)
                    {
                        sb.AppendFormat(" AND (left(item.item_clsno,2) IN({0}) OR left(item.item_clsno,1) IN({0})) ", dataValue);
                    }
                }
                else
                {
                    sb.Append(" AND 1=2");
                }
            }

            // Grouping by the destination prefix matches left(DO_m.d_branch_no,4) in the select
            // list and in the correlated stock_qty subquery.
            sb.Append(@"  group by DO_d.item_no ,  
                             left(DO_m.d_branch_no,4), 
                            item.item_name,
                            item.item_subno ,
                            item.pro_code1,   --属性1
                            item.pro_code2,   --属性2
                            item.pro_code3,   --属性3
                            item.pro_code4,   --属性4
                            item.pro_code5,   --属性5
                            item.pro_code6         

            ");

            var sql = sb.ToString();
            return sql;
        }

    
        /// <summary>
        ///     构造函数
        /// </summary>
        public RptReplenishTraceDOAppService()
        {

        }
    }
}
