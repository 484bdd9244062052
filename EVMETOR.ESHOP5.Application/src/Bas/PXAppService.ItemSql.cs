/*
 * Builds SQL Server text for item lookups. The central GetItemsByBaseWhereSQL returns a whole
 * batch: it fills a temp table with the operator's category grants, then selects items with branch
 * prices, aggregated stock, supplier and an optional storage place, and it stops inside the WHERE
 * clause. The brand, supplier and item-list variants call it and append one more "and" condition,
 * so the string has to stay open-ended, with no ORDER BY or trailing clause. Whoever runs the text
 * must bind @curOperId, @branchno and @itemno.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Evmetor.Payments;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity.SqlServer;
using Quartz.Impl;
using Quartz;
using System.Net.Http;
using EVMETOR.ESHOP5.Application.Bas;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;
using EVMETOR.Common;

using JALVINO.Mall.Service;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        /// <summary>
        /// Adds a brand filter to the base query, and an empty or blank id adds nothing. Quotes in
        /// id are doubled before the value is inlined, so O'Neil becomes 'O''Neil'.
        /// </summary>
        protected string GetItemsByBrandNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            string whereSQL = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // When the setting "brand_one_level_6bit" is "1", the brand must match exactly.
                // Any other value, including the default "0", matches brands that start with id,
                // so "01" also returns brand "0102".
                string isLimit=_sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(isLimit))
                {
                    whereSQL = whereSQL + " and ii.item_brand = '" + id.Trim().Replace("'", "''") + "'";
                }else
                {
                    whereSQL = whereSQL + " and ii.item_brand like '" + id.Trim().Replace("'", "''") + "%'";
                }
            }

            return whereSQL;
        }

        /// <summary>
        /// Works like the brand variant but filters on the item's main supplier, and always by
        /// exact match after trimming and quote doubling.
        /// </summary>
        protected string GetItemsBySupplyNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo,  string gridPattern = "Standard")
        {
            string whereSQL = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                whereSQL = whereSQL + " and ii.main_supcust = '" + id.Trim().Replace("'", "''")+"'";
            }

            return whereSQL;
        }
 

        /// <summary>
        /// Limits the result to the listed item numbers and passes isReadAll as true, so the
        /// page-size cap does not apply. For example, ["A1", null, "B'2"] gives ii.item_no in
        /// ('A1','','B''2').
        /// </summary>
        protected string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, List<string> lstItem, bool isItemBarcode = false,string gridPattern = "Standard")
        {
            string whereSQL = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern,true);
            // An empty list adds no filter, and this check also keeps Aggregate from throwing on
            // an empty sequence.
            if (lstItem.Count > 0)
            {
                string items = lstItem.Select(x => { return "'" + (x ?? "").Replace("'", "''") + "'"; }).Aggregate((x, y) => { return x + "," + y; });
                whereSQL = whereSQL + " and ( " + "ii.item_no in (" + items + ")" + ")";
            }
            return whereSQL;
        }

        /// <summary>
        /// Overload for paged grids, where the row count is capped by the system page-size setting.
        /// </summary>
        protected string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern,false);
        }

        protected string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern, bool isReadAll)
        {
            gridPattern = gridPattern == "" ? "Standard" : gridPattern;
            // Missing keys fall back to false and to an empty string. The text of place_no is
            // never inlined: only whether it is empty decides if the place columns and join are
            // added.
            bool itemExactMatch = (dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]):false);
            string place_no = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            int pageSizeSet = _sysSetSrv.PopPageSizeSet();
            if (isReadAll) {
                // int.MaxValue in TOP in effect removes the row cap.
                pageSizeSet = int.MaxValue;
            }
            var sb = new StringBuilder();

            // Copies the bound operator id into a local T-SQL variable that the grant logic below
            // uses.
            sb.Append($@" DECLARE  @p_curOperId NVARCHAR(30)
                SET @p_curOperId=@curOperId ");
            // Drops any leftover temp table on the session before creating it again, so the batch
            // can run twice on one connection. The table stays empty for operator '1001' and for
            // operators with no row in t_sys_oper_roles. Otherwise it gets the granted category
            // numbers with data_type '0' and data_grant '1'.
            sb.Append($@" if object_id('tempdb..#temp_items_grant') is not null
							DROP TABLE #temp_items_grant
						CREATE TABLE #temp_items_grant(item_clsno varchar(40))
                if @p_curOperId!='1001' AND exists (SELECT 1 FROM dbo.t_sys_oper_roles WHERE oper_id=@p_curOperId)
                BEGIN 
                    insert into #temp_items_grant(item_clsno) 
						SELECT data_no FROM t_sys_oper_data_grant WHERE oper_id=@p_curOperId  
                        AND data_type='0' AND data_grant = '1';
                END");

            
            sb.Append($@" select top({pageSizeSet})");
            
           sb.Append(" isnull(ic.item_clsname,'') as item_clsname,isnull(ibr.item_brandname,'') as item_brandname,");
            sb.Append(" ii.item_no,ii.item_name,ii.item_subno,ii.item_size,ii.price as item_price,ii.item_sup_flag,ii.item_rem,ii.item_supcust,ii.item_clsno,ii.item_brand,ii.unit_no,ii.package_ratio,");
            sb.Append(" ii.pro_code1,ii.pro_code2,ii.pro_code3,ii.pro_code4,ii.pro_code5,ii.pro_code6,isnull(ii.pro_code7,'') as pro_code7,isnull(ii.pro_code8,'') as pro_code8,isnull(ii.pro_code9,'') as pro_code9,ii.purchase_spec,ii.shipment_spec,ii.combine_sta,ii.item_stock,ii.status,ii.try_flag,ii.product_area,");
            sb.Append(" ISNULL(bp.branch_no,'') as branch_no,ii.branch_price,");
            // A branch price row wins. Without one, a branch whose trade_type is '8' gets 0 for
            // price, base_price and sale_price, and any other branch falls back to the item's own
            // prices.
            sb.Append(" ISNULL(bp.price,case bi.trade_type when '8' then 0 else ii.price end) as price,");
            sb.Append(" ISNULL(bp.scheme_price,ii.scheme_price) as scheme_price,ISNULL(bp.vip_price,ii.vip_price) as vip_price,ISNULL(bp.vip_price2,ii.vip_price2) as vip_price2,ISNULL(bp.vip_price3,ii.vip_price3) as vip_price3,ISNULL(bp.vip_price4,ii.vip_price4) as vip_price4,ISNULL(bp.vip_price5,ii.vip_price5) as vip_price5,");
            sb.Append(" ISNULL(bp.base_price1,ii.base_price1) as base_price1,ISNULL(bp.base_price2,ii.base_price2) as base_price2,ISNULL(bp.base_price3,ii.base_price3) as base_price3,ISNULL(bp.base_price4,ii.base_price4) as base_price4,ISNULL(bp.base_price5,ii.base_price5) as base_price5,ISNULL(bp.base_price6,ii.base_price6) as base_price6,ISNULL(bp.base_price7,ii.base_price7) as base_price7,ISNULL(bp.base_price8,ii.base_price8) as base_price8,");
            sb.Append(" ISNULL(bp.base_price,case bi.trade_type when '8' then 0 else ii.base_price end) as base_price,ISNULL(bp.sale_price,case bi.trade_type when '8' then 0 else ii.sale_price end) as sale_price,");
            sb.Append($@"  ii.[item_picture] AS [item_picture], ii.fabric_no,ii.lining_no,
            [Extent19].[fabric_name] AS [fabric_name], 
            [Extent20].[lining_name] AS [lining_name], ");
            // The place columns must line up with the st join added further down under the same
            // condition. Without a place, empty strings keep the column list the same.
            if (!string.IsNullOrEmpty(place_no))
            {
                sb.Append( " st.place_no,st.place_name,");
            }
            else
            {
                sb.Append(" '' as place_no,'' as place_name,");
            }
            
            sb.Append(" ISNULL(bs.stock_qty,0) as stock_qty,");
            sb.Append(" ii.purchase_tax,tax=ii.purchase_tax,ii.sale_tax, ");
            sb.Append(" ISNULL(bp.sale_flag,ii.sale_flag) as sale_flag,");
            sb.Append(" ii.valid_days,ii.main_supcust,ISNULL(bs.avg_cost,0) as avg_cost,cost_price=ISNULL(bs.avg_cost,0),");
            sb.Append(" sup.sup_name,");
            sb.Append(" ii.not_sale_days,ii.stock_type");
            sb.Append(" from t_bd_item_info ii");
            sb.Append(" left join t_bd_item_cls ic on ic.item_clsno = ii.item_clsno");
            sb.Append(" left join t_bd_item_brand ibr on ibr.item_brand = ii.item_brand");
            sb.Append(" left join t_bd_supcust_info sup on sup.supcust_no = ii.main_supcust");
            sb.Append(@" LEFT OUTER JOIN t_bd_fabric_code AS [Extent19] ON ii.[fabric_no] = [Extent19].[fabric_id] ");
            sb.Append(@" LEFT OUTER JOIN t_bd_lining_code AS [Extent20] ON ii.[lining_no] = [Extent20].[lining_id] ");
            // Branch prices are keyed by the first four characters of @branchno.
            sb.Append(" left join t_pc_branch_price bp on bp.item_no = ii.item_no and bp.branch_no = left(@branchno,4)");
            // stockNo matters here only by its length. Six characters sums the stock of that exact
            // branch; any other length sums every branch whose first four characters equal
            // @branchno. avg_cost is a plain average of the matched rows, so costs of 10 and 14
            // give 12 whatever the quantities.
            if (stockNo.Length == 6)
            {
                sb.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where ibs.branch_no = @branchno group by item_no) bs on bs.item_no = ii.item_no");
            }
            else
            {
                sb.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where left(ibs.branch_no,4) = @branchno group by item_no) bs on bs.item_no = ii.item_no");
            }
            // A single trade_type row is joined to every item through 1 = 1. If no branch matches,
            // bi is NULL, the CASE takes the else branch, and item prices are used.
            sb.Append($@" left outer join (SELECT top(1) trade_type FROM t_bd_branch_info WHERE substring(branch_no,1,4) = @branchno) AS bi on 1 = 1");
            if (!string.IsNullOrEmpty(place_no))
            {
                // For each item with a stock target at the branch, only one place is kept: the one
                // with the lowest status. The branch test also counts a NULL branch and a NULL
                // @branchno as a match.
                sb.Append($@" LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no3], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]");
                sb.Append($@"     FROM   (SELECT ");
                sb.Append($@"     [Distinct1].[item_no] AS [item_no]");
                sb.Append($@"     FROM ( SELECT DISTINCT ");
                sb.Append($@"     [Extent6].[item_no] AS [item_no]");
                sb.Append($@"     FROM  [dbo].[t_im_stock_target] AS [Extent6]");
                sb.Append($@"     INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]");
                sb.Append($@"     WHERE (([Extent6].[branch_no] = @branchno) AND ( NOT ([Extent6].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@branchno IS NULL))");
                sb.Append($@"     )  AS [Distinct1] ) AS [Project3]");
                sb.Append($@"     CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]");
                sb.Append($@"     FROM ( SELECT ");
                sb.Append($@"     [Extent8].[item_no] AS [item_no], ");
                sb.Append($@"     [Extent9].[place_no] AS [place_no], ");
                sb.Append($@"     [Extent9].[place_name] AS [place_name],");
                sb.Append($@"     [Extent9].[status] AS [status]");
                sb.Append($@"     FROM  [dbo].[t_im_stock_target] AS [Extent8]");
                sb.Append($@"     INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]");
                sb.Append($@"     WHERE ((([Extent8].[branch_no] = @branchno) AND ( NOT ([Extent8].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@branchno IS NULL))) AND ([Project3].[item_no] = [Extent8].[item_no])");
                sb.Append($@"     )  AS [Project4]");
                sb.Append($@"     ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS st ON ii.[item_no] = st.[item_no3]");
            }
            sb.Append(" where 1 = 1 ");
            // An empty grant table means no category restriction. Otherwise the first two
            // characters of the item class must be a granted entry, so a grant of '01' admits
            // class '0103'.
            sb.Append($@" and (0=(select count(1) from #temp_items_grant) 
	                      or exists(select item_clsno from #temp_items_grant as ig 
                          where ig.item_clsno =left(ii.item_clsno,2) ) ) ");
            // Items with no stock row have a NULL stock_qty, and NULL <> 0 is not true, so those
            // items are dropped as well. Negative quantities are kept.
            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                //是否过滤无库存商品
                sb.Append(" and bs.stock_qty <> 0");
            }

            // The fragments appended here continue the same WHERE clause after the grant
            // condition.
            sb.Append(GetExtraWhereSQL(dicQueryParams));
            sb.Append(GetAuthorizationSQL(curOperId));

            // Exact mode compares five columns for equality. Otherwise LIKE uses @itemno as it is
            // bound, so any wildcards must already be part of the parameter value.
            if (itemExactMatch)
            {
                sb.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno )");
            }
            else
            {
                sb.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno)");
            }

            //不是总部的话需要控制线上价格启用
            if(curBranchNo != "0000"){
                // Only branch '0000' sees every item. Any other branch number, blank included,
                // sees only items whose branch_price is '1'.
                sb.Append(" and ii.branch_price = '1'");
            }
            
            // The text ends inside the WHERE clause, so callers can append "and ..." conditions
            // straight after it.
            return sb.ToString();
        }

        protected virtual void CompleteProCodeName_new(PXItemDTO item)
        {
            var proGroupNoList = new List<string>();
            proGroupNoList.Add(item.item_no);
        }
    }
}
