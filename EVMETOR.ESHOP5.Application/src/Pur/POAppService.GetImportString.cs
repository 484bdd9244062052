/*
 * Builds, but does not run, a T-SQL batch that looks up items for a purchase-order import. It
 * reads branch and trade settings from the query dictionary, turns the item list into quoted
 * literals and picks a storage-place subquery, then formats both into one large SELECT. The batch
 * declares its own variables from @p_branch_no, @p_tradeType, @p_branchHeader and
 * @p_currentBranchNo, so whoever executes the returned text must bind those parameters. Class and
 * brand restrictions from GrantByClass and GrantByBrand are appended last, after the item WHERE
 * clause, so their text joins that clause.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns SQL text only and the caller runs it. dicQueryParams supplies branch and trade
        /// settings, and lstItemNo holds the codes to look up. currentOperId and currentBranchNo
        /// are passed on to the class and brand grant builders.
        /// </summary>
        protected override string GetImportString(Dictionary<string, object> dicQueryParams, List<string> lstItemNo, string currentOperId, string currentBranchNo)
        {
            // Each setting falls back to a default when its key is absent: an empty branch, trade
            // type "0", header "0000", flags false and an empty area.
            string branch_no = SIConverter.TryStr(dicQueryParams.ContainsKey("branchNo") ? dicQueryParams["branchNo"] : "");
            string tradeType = SIConverter.TryStr(dicQueryParams.ContainsKey("TradeType") ? dicQueryParams["TradeType"] : "0");
            // Boolean.Parse accepts only "true" or "false" in any case, so other stored text such
            // as "1" throws FormatException here. A missing key gives false without parsing.
            Boolean isBranchLeague = dicQueryParams.ContainsKey("IsBranchLeague") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsBranchLeague"], "false")) : false;
            string branchHeader = SIConverter.TryStr(dicQueryParams.ContainsKey("BranchHeader") ? dicQueryParams["BranchHeader"] : "0000");
            // Same parsing rule as above; isAreaLogin and currentAreaNo only reach the class and
            // brand grant builders at the end.
            Boolean isAreaLogin = dicQueryParams.ContainsKey("IsAreaLogin") ? Boolean.Parse(SIConverter.TryStr(dicQueryParams["IsAreaLogin"], "false")) : false;
            string currentAreaNo = SIConverter.TryStr(dicQueryParams.ContainsKey("CurrentAreaNo") ? dicQueryParams["CurrentAreaNo"] : "");
            // Convert.ToString turns a null value into an empty string, so a key that is present
            // but null behaves like a missing one and selects the blank place subquery.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            // sb collects the whole batch. @branch_no starts as @p_branch_no and is replaced
            // before the SELECT when @trade_type is '1' (by @gbranch_no) or when @branch_header is
            // set and not '0000' (by the header). In both cases #temp_items_grant is filled with
            // the t_bd_item_self rows of @gbranch_no whose status is '1'. An empty temp table lets
            // every item through; a filled one limits results to those items. Example: trade type
            // '1' with current branch 0002 means prices, stock and places come from 0002 and only
            // its listed items match.
            StringBuilder sb = new StringBuilder();
            // sbList becomes the literal list placed at {0}. The same list is tested against
            // item_no, item_subno, item_supcust and item_rem, so a code matching any of those
            // columns selects the item. Rows with status '2' or '3' or combine_sta '1' are
            // dropped, and the inner join to t_bd_item_barcode yields one row per barcode. Because
            // the SQL goes through AppendFormat, any literal brace added to it must be doubled.
            StringBuilder sbList = new StringBuilder();

            //拼接构造商品信息
            for (int i = 0; i < lstItemNo.Count; i++)
            {
                // Null entries become empty strings, and each single quote is doubled so the value
                // stays one SQL literal: O'K becomes 'O''K'.
                string item_no = (lstItemNo[i] ?? string.Empty).Replace("'", "''");
                // Only the first literal lacks a leading comma: ["A","B"] gives 'A', 'B' .
                if (i == 0)
                    sbList.Append(string.Format("'{0}'", item_no));
                else
                    sbList.Append(string.Format(", '{0}' ", item_no));

            }

            // itemPlaceSql is placed at {2} and left-joined as tg on item_no. Its @branch_no is
            // the batch variable, so it sees the branch after any trade-type or header swap.
            // Separately, the Apply1 join in the main query gives each item the first place, by
            // ascending place status, among its stock targets at that branch.
            StringBuilder itemPlaceSql = new StringBuilder();
            // With a requirePlace value, tg holds for each item the lowest place_no among its
            // stock targets at the branch whose place status is '0'. That place is joined back to
            // t_bd_item_place for the name.
            if (!string.IsNullOrEmpty(requirePlace))
            {
                itemPlaceSql.Append(@"select item_no,place.place_no,place.place_name from t_bd_item_place as place 
							inner join (
								select 
									item_no, min(tg.place_no) as place_no   
								from t_im_stock_target as tg
								inner join t_bd_item_place as place on place.branch_no = tg.branch_no and place.place_no = tg.place_no 
								where tg.branch_no = @branch_no and place.[status] = '0'
								group by item_no 
							) as a on a.place_no = place.place_no and place.branch_no = @branch_no 
						");
            }
            else
            {
                // Without requirePlace, a single row of empty strings keeps the same three columns
                // so the join at {2} stays valid SQL. It matches only items whose item_no is
                // empty.
                itemPlaceSql.Append(@" select item_no='',place_no='',place_name='' 
						");
            }
            //商品查询sql
            sb.AppendFormat(@"declare 
						@branch_no varchar(8), @sbranch varchar(4)
						select @branch_no = @p_branch_no   
						select @sbranch = @branch_no;						
						
						declare @trade_type char(1),@branch_header varchar(4), @gbranch_no varchar(4) 
						select @trade_type = @p_tradeType, @branch_header = @p_branchHeader, @gbranch_no = @p_currentBranchNo;

						if object_id('tempdb..#temp_items_grant') is not null
							DROP TABLE #temp_items_grant
						CREATE TABLE #temp_items_grant(item_no varchar(40))
						
						if(@trade_type = '1' or (isnull(@branch_header,'')!='' and @branch_header != '0000'))
						begin 
							select @branch_no = case when @trade_type = '1' then @gbranch_no else @branch_header end;
							insert into #temp_items_grant(item_no) 
							select item_no from t_bd_item_self as its where its.branch_no = @gbranch_no and its.[status] = '1'
						end 						

                SELECT 
                    1 AS [C1], 
                    item.[item_no] AS [item_no], 
                    item.[item_name] AS [item_name], 
                    item.[item_subno] AS [item_subno], 
                    item.[item_size] AS [item_size], 
                    item.[price] AS [price], 
                    item.[item_sup_flag] AS [item_sup_flag], 
                    [Extent2].[item_barcode] AS [item_barcode], 
                    item.[item_rem] AS [item_rem], 
                    item.[item_supcust] AS [item_supcust], 
                    item.[item_clsno] AS [item_clsno], 
                    item.[item_brand] AS [item_brand], icls.item_clsname,ibrd.item_brandname,
                    item.[unit_no] AS [unit_no], 
                    item.[valid_days] AS [valid_days], 
                    item.[pro_code1] AS [pro_code1], 
                    item.[pro_code2] AS [pro_code2], 
                    item.[pro_code3] AS [pro_code3], 
                    item.[pro_code4] AS [pro_code4], 
                    item.[pro_code5] AS [pro_code5], 
                    item.[pro_code6] AS [pro_code6], 
                    item.[main_supcust] AS [main_supcust], 
                    item.[purchase_spec] AS [purchase_spec], 
                    item.[shipment_spec] AS [shipment_spec], 
                    item.[purchase_tax] AS [purchase_tax], 
                    item.[sale_tax] AS [sale_tax], 
                    item.[combine_sta] AS [combine_sta], 
                    item.[item_stock] AS [item_stock], 
                    item.[status] AS [status], 
                    item.[try_flag] AS [try_flag], 
                    item.[stock_type] AS [stock_type], 
                    item.[product_area] AS [product_area], 
                    item.[package_ratio] AS [package_ratio], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN '' ELSE [Extent3].[branch_no] END AS [branch_no], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN '' WHEN ([Extent3].[sale_flag] IS NULL) THEN item.[sale_flag] ELSE [Extent3].[sale_flag] END AS [sale_flag], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN CASE WHEN (('8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.[price] END WHEN ([Extent3].[price] IS NULL) THEN CASE WHEN (('8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.[price] END ELSE [Extent3].[price] END AS [price], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price] IS NULL) THEN item.[base_price] ELSE [Extent3].[base_price] END AS [base_price], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN CASE WHEN (('8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.[sale_price] END WHEN ([Extent3].[sale_price] IS NULL) THEN item.[sale_price] ELSE [Extent3].[sale_price] END AS [sale_price], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price] IS NULL) THEN item.[vip_price] ELSE [Extent3].[vip_price] END AS [vip_price], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[scheme_price] IS NULL) THEN item.[scheme_price] ELSE [Extent3].[scheme_price] END AS [scheme_price], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price2] IS NULL) THEN item.[vip_price2] ELSE [Extent3].[vip_price2] END AS [vip_price2], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price3] IS NULL) THEN item.[vip_price3] ELSE [Extent3].[vip_price3] END AS [vip_price3], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price4] IS NULL) THEN item.[vip_price4] ELSE [Extent3].[vip_price4] END AS [vip_price4], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price5] IS NULL) THEN item.[vip_price5] ELSE [Extent3].[vip_price5] END AS [vip_price5], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price1] IS NULL) THEN item.[base_price1] ELSE [Extent3].[base_price1] END AS [base_price1], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price2] IS NULL) THEN item.[base_price2] ELSE [Extent3].[base_price2] END AS [base_price2], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price3] IS NULL) THEN item.[base_price3] ELSE [Extent3].[base_price3] END AS [base_price3], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price4] IS NULL) THEN item.[base_price4] ELSE [Extent3].[base_price4] END AS [base_price4], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price5] IS NULL) THEN item.[base_price5] ELSE [Extent3].[base_price5] END AS [base_price5], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price6] IS NULL) THEN item.[base_price6] ELSE [Extent3].[base_price6] END AS [base_price6], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price7] IS NULL) THEN item.[base_price7] ELSE [Extent3].[base_price7] END AS [base_price7], 
                    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price8] IS NULL) THEN item.[base_price8] ELSE [Extent3].[base_price8] END AS [base_price8], 
                    CASE WHEN ([Apply2].[C1] IS NULL) THEN CASE WHEN (([Extent4].[item_no] IS NULL) AND ([Extent4].[branch_no] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Extent4].[stock_qty] END ELSE [Apply2].[C1] END AS [stock_qty], 
                    CASE WHEN (([Extent4].[item_no] IS NULL) AND ([Extent4].[branch_no] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Extent4].[avg_cost] END AS [cost_price], 
                    item.[not_sale_days] AS [not_sale_days], 
                    [Apply1].[place_no] AS [place_no], 
                    [Apply1].[place_name] AS [place_name], 
                    item.[item_picture] AS [item_picture], 
                    item.[fabric_no] AS [fabric_no], 
                    item.[lining_no] AS [lining_no], 
                    CASE WHEN ([Extent16].[fabric_id] IS NULL) THEN '' ELSE [Extent16].[fabric_name] END AS [fabric_name], 
                    CASE WHEN ([Extent17].[lining_id] IS NULL) THEN '' ELSE [Extent17].[lining_name] END AS [lining_name]
                    FROM         [dbo].[t_bd_item_info] AS item
                    INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON item.[item_no] = [Extent2].[item_no]
                    LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@branch_no, 0 + 1, 4))) AND (SUBSTRING(@branch_no, 0 + 1, 4) IS NOT NULL) AND (item.[item_no] = [Extent3].[item_no])
                    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] = @branch_no) AND (@branch_no IS NOT NULL) AND (item.[item_no] = [Extent4].[item_no])
                    LEFT OUTER JOIN  (SELECT 
                        [Extent5].[trade_type] AS [trade_type]
                        FROM [dbo].[t_bd_branch_info] AS [Extent5]
                        WHERE @branch_no = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
                    LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no1], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]
                        FROM   (SELECT 
                            @branch_no AS [p__linq__3], 
                            [Distinct1].[item_no] AS [item_no]
                            FROM ( SELECT DISTINCT 
                                [Extent6].[item_no] AS [item_no]
                                FROM  [dbo].[t_im_stock_target] AS [Extent6]
                                INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]
                                WHERE (([Extent6].[branch_no] = @branch_no) AND ( NOT ([Extent6].[branch_no] IS NULL OR @branch_no IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@branch_no IS NULL))
                            )  AS [Distinct1] ) AS [Project3]
                        CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]
                            FROM ( SELECT 
                                [Extent8].[item_no] AS [item_no], 
                                [Extent9].[place_no] AS [place_no], 
                                [Extent9].[place_name] AS [place_name], 
                                [Extent9].[status] AS [status]
                                FROM  [dbo].[t_im_stock_target] AS [Extent8]
                                INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]
                                WHERE ((([Extent8].[branch_no] = @branch_no) AND ( NOT ([Extent8].[branch_no] IS NULL OR @branch_no IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@branch_no IS NULL))) AND (([Project3].[item_no] = [Extent8].[item_no]) OR (([Project3].[item_no] IS NULL) AND ([Extent8].[item_no] IS NULL)))
                            )  AS [Project4]
                            ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS [Apply1] ON item.[item_no] = [Apply1].[item_no1]
                    LEFT OUTER JOIN  (SELECT [Limit2].[item_no] AS [item_no], [Limit2].[C1] AS [C1]
                        FROM   (SELECT 
                            @branch_no AS [p__linq__4], 
                            [Distinct2].[comb_item_no] AS [comb_item_no]
                            FROM ( SELECT DISTINCT 
                                [Extent10].[comb_item_no] AS [comb_item_no]
                                FROM   [dbo].[t_bd_item_combsplit] AS [Extent10]
                                INNER JOIN [dbo].[t_bd_item_info] AS [Extent11] ON [Extent10].[comb_item_no] = [Extent11].[item_no]
                                INNER JOIN [dbo].[t_im_branch_stock] AS [Extent12] ON [Extent11].[item_no] = [Extent12].[item_no]
                                WHERE ('4' = [Extent11].[combine_sta]) AND ([Extent11].[combine_sta] IS NOT NULL) AND ([Extent12].[branch_no] = @branch_no) AND (@branch_no IS NOT NULL)
                            )  AS [Distinct2] ) AS [Project6]
                        CROSS APPLY  (SELECT TOP (1) [Project7].[item_no] AS [item_no], [Project7].[C1] AS [C1]
                            FROM ( SELECT 
                                [Filter5].[item_no2] AS [item_no], 
                                CASE WHEN ([Extent15].[stock_qty] IS NULL) THEN cast(0 as decimal(18)) ELSE [Extent15].[stock_qty] END AS [C1]
                                FROM   (SELECT [Extent13].[item_no] AS [item_no2], [Extent13].[comb_item_no] AS [comb_item_no], [Extent14].[item_no] AS [item_no3]
                                    FROM  [dbo].[t_bd_item_combsplit] AS [Extent13]
                                    INNER JOIN [dbo].[t_bd_item_info] AS [Extent14] ON [Extent13].[comb_item_no] = [Extent14].[item_no]
                                    WHERE ('4' = [Extent14].[combine_sta]) AND ([Extent14].[combine_sta] IS NOT NULL) ) AS [Filter5]
                                INNER JOIN [dbo].[t_im_branch_stock] AS [Extent15] ON [Filter5].[item_no3] = [Extent15].[item_no]
                                WHERE ([Extent15].[branch_no] = @branch_no) AND (@branch_no IS NOT NULL) AND ([Project6].[comb_item_no] = [Filter5].[comb_item_no])
                            )  AS [Project7]
                            ORDER BY [Project7].[item_no] ASC ) AS [Limit2] ) AS [Apply2] ON item.[item_no] = [Apply2].[item_no]
                            LEFT OUTER JOIN [dbo].[t_bd_fabric_code] AS [Extent16] ON item.[fabric_no] = [Extent16].[fabric_id]
                            LEFT OUTER JOIN [dbo].[t_bd_lining_code] AS [Extent17] ON item.[lining_no] = [Extent17].[lining_id]
                            LEFT OUTER JOIN dbo.t_bd_item_cls icls ON  icls.item_clsno=item.item_clsno
                            LEFT OUTER JOIN  dbo.t_bd_item_brand ibrd on ibrd.item_brand=item.item_brand
                            left join 
						        (
							        {2}
						        ) as tg on tg.item_no = item.item_no 
                            WHERE (item.[item_no] IN ({0}) OR item.[item_subno] IN ({0})	        
	                           OR item.[item_supcust] IN ({0})  OR item.[item_rem] IN ({0})
	                            )
                                and (0=(select count(1) from #temp_items_grant) 
	                             or exists(select item_no from #temp_items_grant as ig where ig.item_no = item.item_no) ) 
		                         AND item.[status]!='2' and item.[status]!='3' 
		                          AND  item.[combine_sta]!='1'", sbList.ToString(), branch_no, itemPlaceSql.ToString()
            );
            // GrantByClass gets the item alias and its class column. Its text is appended right
            // after the last WHERE condition, so it becomes part of that clause. tradeType,
            // isAreaLogin and currentAreaNo go with it.
            string grantClass = GrantByClass("item", "item_clsno", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            // Class text goes in before brand text, and both extend the WHERE clause as plain SQL.
            sb.Append(grantClass);

            // Built the same way against item.item_brand. It is appended after the class text, so
            // it also lands at the very end of the batch.
            string grantBrand = GrantByBrand("item", "item_brand", dicQueryParams, currentOperId, currentBranchNo, tradeType, isAreaLogin, currentAreaNo);
            sb.Append(grantBrand);

            // Prices come from t_pc_branch_price for the first four characters of @branch_no. When
            // the branch value is null, price falls back to the master price, or 0 for trade_type
            // '8'; the other prices fall back to their master values. With no branch price row at
            // all, price and sale_price become 0 for trade_type '8' and otherwise the master
            // values, while base and VIP prices become 0. stock_qty is the branch stock or 0. The
            // exception is an item listed in t_bd_item_combsplit.item_no under a combine_sta '4'
            // item: it takes that item's branch stock, though only the lowest such item_no gets
            // it.
            return sb.ToString();
        }
    }
}
