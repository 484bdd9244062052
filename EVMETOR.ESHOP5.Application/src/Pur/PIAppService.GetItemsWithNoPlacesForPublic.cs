/*
 * Builds one raw SQL query that returns item rows for a stock location, one per barcode row, with
 * branch prices, stock totals and lookup names, then maps each row into an InnerItemInfo. The
 * query text starts from a fixed base ending in "where 1=1", and AND clauses are appended to it.
 * These add brand or category rights filters when price data authorization is on, an optional item
 * code list, a fixed barcode match and a sale flag exclusion. Caller values travel as SqlParameter
 * objects gathered in one list, while rights lists are spliced into the text. The finished text
 * and parameters go to EFExtensions.SqlQueryForDatatable, and the DataTable it returns is read
 * column by column.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        #region 获取所有商品信息(有库存、无库存)
        /// <param name="itemBarcode">用于限查询条件</param>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // Item rows come from t_bd_item_info inner joined to t_bd_item_barcode, so an item
            // with no barcode row never appears. Left joins add branch prices, branch stock,
            // colour, size, fabric, lining, class and brand names. They also add the trade_type of
            // the branch whose number equals @stockNo; that join is on 1=1, so trade_type is null
            // when no such branch exists. C4 is the branch price when a branch row has one, else 0
            // when trade_type is '8', else the item price; for example, item price 10 and branch
            // price 12 give 12. C21 is the matched stock_qty sum, or 0 without a stock row.
            string sql = @"SELECT 
    1 AS [C1], 
    [Project3].[item_no] AS [item_no], 
    [Project3].[item_name] AS [item_name], 
    [Project3].[item_subno] AS [item_subno], 
    [Project3].[item_size] AS [item_size], 
    [Project3].[price] AS [price], 
    [Project3].[item_sup_flag] AS [item_sup_flag], 
    [Project3].[item_barcode] AS [item_barcode], 
    [Project3].[item_rem] AS [item_rem], 
    [Project3].[item_supcust] AS [item_supcust], 
    [Project3].[item_clsno] AS [item_clsno], 
    [Project3].[item_brand] AS [item_brand], 
    [Project3].[unit_no] AS [unit_no], 
    [Project3].[valid_days] AS [valid_days], 
    [Project3].[pro_code1] AS [pro_code1], 
    [Project3].[pro_code2] AS [pro_code2], 
    [Project3].[pro_code3] AS [pro_code3], 
    [Project3].[pro_code4] AS [pro_code4], 
    [Project3].[pro_code5] AS [pro_code5], 
    [Project3].[pro_code6] AS [pro_code6], 
    [Project3].[main_supcust] AS [main_supcust], 
    [Project3].[purchase_spec] AS [purchase_spec], 
    [Project3].[shipment_spec] AS [shipment_spec], 
    [Project3].[purchase_tax] AS [purchase_tax], 
    [Project3].[sale_tax] AS [sale_tax], 
    [Project3].[combine_sta] AS [combine_sta], 
    [Project3].[item_stock] AS [item_stock], 
    [Project3].[status] AS [status], 
    [Project3].[try_flag] AS [try_flag], 
    [Project3].[stock_type] AS [stock_type], 
    [Project3].[product_area] AS [product_area], 
    [Project3].[package_ratio] AS [package_ratio], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN N'' ELSE [Project3].[branch_no] END AS [C2], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN N'' WHEN ([Project3].[sale_flag1] IS NULL) THEN [Project3].[sale_flag] ELSE [Project3].[sale_flag1] END AS [C3], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project3].[trade_type]) AND ([Project3].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[price] END WHEN ([Project3].[price1] IS NULL) THEN CASE WHEN ((N'8' = [Project3].[trade_type]) AND ([Project3].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[price] END ELSE [Project3].[price1] END AS [C4], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project3].[trade_type]) AND ([Project3].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[base_price] END WHEN ([Project3].[base_price9] IS NULL) THEN [Project3].[base_price] ELSE [Project3].[base_price9] END AS [C5], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project3].[trade_type]) AND ([Project3].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[sale_price] END WHEN ([Project3].[sale_price1] IS NULL) THEN [Project3].[sale_price] ELSE [Project3].[sale_price1] END AS [C6], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[vip_price1] IS NULL) THEN [Project3].[vip_price] ELSE [Project3].[vip_price1] END AS [C7], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[scheme_price1] IS NULL) THEN [Project3].[scheme_price] ELSE [Project3].[scheme_price1] END AS [C8], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[vip_price21] IS NULL) THEN [Project3].[vip_price2] ELSE [Project3].[vip_price21] END AS [C9], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[vip_price31] IS NULL) THEN [Project3].[vip_price3] ELSE [Project3].[vip_price31] END AS [C10], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[vip_price41] IS NULL) THEN [Project3].[vip_price4] ELSE [Project3].[vip_price41] END AS [C11], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[vip_price51] IS NULL) THEN [Project3].[vip_price5] ELSE [Project3].[vip_price51] END AS [C12], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price11] IS NULL) THEN [Project3].[base_price1] ELSE [Project3].[base_price11] END AS [C13], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price21] IS NULL) THEN [Project3].[base_price2] ELSE [Project3].[base_price21] END AS [C14], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price31] IS NULL) THEN [Project3].[base_price3] ELSE [Project3].[base_price31] END AS [C15], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price41] IS NULL) THEN [Project3].[base_price4] ELSE [Project3].[base_price41] END AS [C16], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price51] IS NULL) THEN [Project3].[base_price5] ELSE [Project3].[base_price51] END AS [C17], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price61] IS NULL) THEN [Project3].[base_price6] ELSE [Project3].[base_price61] END AS [C18], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price71] IS NULL) THEN [Project3].[base_price7] ELSE [Project3].[base_price71] END AS [C19], 
    CASE WHEN (([Project3].[branch_no] IS NULL) AND ([Project3].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project3].[base_price81] IS NULL) THEN [Project3].[base_price8] ELSE [Project3].[base_price81] END AS [C20], 
    CASE WHEN (([Project3].[item_no2] IS NULL) AND ([Project3].[branch_no1] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[C1] END AS [C21], 
    CASE WHEN (([Project3].[item_no2] IS NULL) AND ([Project3].[branch_no1] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Project3].[avg_cost] END AS [C22], 
    [Project3].[not_sale_days] AS [not_sale_days], 
    N'' AS [C23], 
    N'' AS [C24], 
    [Project3].[item_picture] AS [item_picture], 
    [Project3].[fabric_no] AS [fabric_no], 
       [Project3].[lining_no] AS [lining_no],
    [Project3].color_id,
	[Project3].color_name,
	[Project3].size_id,
	[Project3].size_name,
    [Project3].lining_name,
    [Project3].fabric_name,[Project3].item_clsname,[Project3].item_brandname
    FROM ( SELECT 
        [Project2].[item_no] AS [item_no], 
        [Project2].[item_subno] AS [item_subno], 
        [Project2].[item_name] AS [item_name], 
        [Project2].[item_clsno] AS [item_clsno], 
        [Project2].[item_brand] AS [item_brand], 
        [Project2].[unit_no] AS [unit_no], 
        [Project2].[item_size] AS [item_size], 
        [Project2].[price] AS [price], 
        [Project2].[base_price] AS [base_price], 
        [Project2].[sale_price] AS [sale_price], 
        [Project2].[vip_price] AS [vip_price], 
        [Project2].[combine_sta] AS [combine_sta], 
        [Project2].[status] AS [status], 
        [Project2].[sale_flag] AS [sale_flag], 
        [Project2].[purchase_tax] AS [purchase_tax], 
        [Project2].[sale_tax] AS [sale_tax], 
        [Project2].[purchase_spec] AS [purchase_spec], 
        [Project2].[shipment_spec] AS [shipment_spec], 
        [Project2].[item_supcust] AS [item_supcust], 
        [Project2].[main_supcust] AS [main_supcust], 
        [Project2].[item_sup_flag] AS [item_sup_flag], 
        [Project2].[item_stock] AS [item_stock], 
        [Project2].[item_rem] AS [item_rem], 
        [Project2].[pro_code1] AS [pro_code1], 
        [Project2].[pro_code2] AS [pro_code2], 
        [Project2].[pro_code3] AS [pro_code3], 
        [Project2].[pro_code4] AS [pro_code4], 
        [Project2].[pro_code5] AS [pro_code5], 
        [Project2].[pro_code6] AS [pro_code6], 
        [Project2].[scheme_price] AS [scheme_price], 
        [Project2].[vip_price2] AS [vip_price2], 
        [Project2].[vip_price3] AS [vip_price3], 
        [Project2].[vip_price4] AS [vip_price4], 
        [Project2].[vip_price5] AS [vip_price5], 
        [Project2].[valid_days] AS [valid_days], 
        [Project2].[product_area] AS [product_area], 
        [Project2].[item_picture] AS [item_picture], 
        [Project2].[base_price1] AS [base_price1], 
        [Project2].[base_price2] AS [base_price2], 
        [Project2].[base_price3] AS [base_price3], 
        [Project2].[base_price4] AS [base_price4], 
        [Project2].[base_price5] AS [base_price5], 
        [Project2].[base_price6] AS [base_price6], 
        [Project2].[base_price7] AS [base_price7], 
        [Project2].[base_price8] AS [base_price8], 
        [Project2].[try_flag] AS [try_flag], 
        [Project2].[stock_type] AS [stock_type], 
        [Project2].[not_sale_days] AS [not_sale_days], 
        [Project2].[package_ratio] AS [package_ratio], 
        [Project2].[fabric_no] AS [fabric_no], 
        [Project2].[lining_no] AS [lining_no], 
        [Project2].[item_barcode] AS [item_barcode], 
        [Project2].[branch_no] AS [branch_no], 
        [Project2].[item_no1] AS [item_no1], 
        [Project2].[price1] AS [price1], 
        [Project2].[base_price9] AS [base_price9], 
        [Project2].[sale_price1] AS [sale_price1], 
        [Project2].[vip_price1] AS [vip_price1], 
        [Project2].[scheme_price1] AS [scheme_price1], 
        [Project2].[vip_price21] AS [vip_price21], 
        [Project2].[vip_price31] AS [vip_price31], 
        [Project2].[vip_price41] AS [vip_price41], 
        [Project2].[vip_price51] AS [vip_price51], 
        [Project2].[sale_flag1] AS [sale_flag1], 
        [Project2].[base_price11] AS [base_price11], 
        [Project2].[base_price21] AS [base_price21], 
        [Project2].[base_price31] AS [base_price31], 
        [Project2].[base_price41] AS [base_price41], 
        [Project2].[base_price51] AS [base_price51], 
        [Project2].[base_price61] AS [base_price61], 
        [Project2].[base_price71] AS [base_price71], 
        [Project2].[base_price81] AS [base_price81], 
        [Project2].[item_no2] AS [item_no2], 
        [Project2].[branch_no1] AS [branch_no1], 
        [Project2].[avg_cost] AS [avg_cost], 
       [Project2].[trade_type] AS [trade_type], 
        [Project2].color_id,
	    [Project2].color_name,
	    [Project2].size_id,
	    [Project2].size_name,
        [Project2].lining_name,
        [Project2].fabric_name,[Project2].item_clsname,[Project2].item_brandname,
        (SELECT 
            SUM([Extent6].[stock_qty]) AS [A1]
            FROM [dbo].[t_im_branch_stock] AS [Extent6]
            WHERE ([Extent6].[branch_no] LIKE @stockNo ESCAPE N'~') AND ([Extent6].[item_no] = [Project2].[item_no])) AS [C1]
        FROM ( SELECT 
            [Extent1].[item_no] AS [item_no], 
            [Extent1].[item_subno] AS [item_subno], 
            [Extent1].[item_name] AS [item_name], 
            [Extent1].[item_clsno] AS [item_clsno], 
            [Extent1].[item_brand] AS [item_brand], 
            [Extent1].[unit_no] AS [unit_no], 
            [Extent1].[item_size] AS [item_size], 
            [Extent1].[price] AS [price], 
            [Extent1].[base_price] AS [base_price], 
            [Extent1].[sale_price] AS [sale_price], 
            [Extent1].[vip_price] AS [vip_price], 
            [Extent1].[combine_sta] AS [combine_sta], 
            [Extent1].[status] AS [status], 
            [Extent1].[sale_flag] AS [sale_flag], 
            [Extent1].[purchase_tax] AS [purchase_tax], 
            [Extent1].[sale_tax] AS [sale_tax], 
            [Extent1].[purchase_spec] AS [purchase_spec], 
            [Extent1].[shipment_spec] AS [shipment_spec], 
            [Extent1].[item_supcust] AS [item_supcust], 
            [Extent1].[main_supcust] AS [main_supcust], 
            [Extent1].[item_sup_flag] AS [item_sup_flag], 
            [Extent1].[item_stock] AS [item_stock], 
            [Extent1].[item_rem] AS [item_rem], 
            [Extent1].[pro_code1] AS [pro_code1], 
            [Extent1].[pro_code2] AS [pro_code2], 
            [Extent1].[pro_code3] AS [pro_code3], 
            [Extent1].[pro_code4] AS [pro_code4], 
            [Extent1].[pro_code5] AS [pro_code5], 
            [Extent1].[pro_code6] AS [pro_code6], 
            [Extent1].[scheme_price] AS [scheme_price], 
            [Extent1].[vip_price2] AS [vip_price2], 
            [Extent1].[vip_price3] AS [vip_price3], 
            [Extent1].[vip_price4] AS [vip_price4], 
            [Extent1].[vip_price5] AS [vip_price5], 
            [Extent1].[valid_days] AS [valid_days], 
            [Extent1].[product_area] AS [product_area], 
            [Extent1].[item_picture] AS [item_picture], 
            [Extent1].[base_price1] AS [base_price1], 
            [Extent1].[base_price2] AS [base_price2], 
            [Extent1].[base_price3] AS [base_price3], 
            [Extent1].[base_price4] AS [base_price4], 
            [Extent1].[base_price5] AS [base_price5], 
            [Extent1].[base_price6] AS [base_price6], 
            [Extent1].[base_price7] AS [base_price7], 
            [Extent1].[base_price8] AS [base_price8], 
            [Extent1].[try_flag] AS [try_flag], 
            [Extent1].[stock_type] AS [stock_type], 
            [Extent1].[not_sale_days] AS [not_sale_days], 
            [Extent1].[package_ratio] AS [package_ratio], 
            [Extent1].[fabric_no] AS [fabric_no], 
            [Extent1].[lining_no] AS [lining_no], 
            [Extent2].[item_barcode] AS [item_barcode], 
            [Extent3].[branch_no] AS [branch_no], 
            [Extent3].[item_no] AS [item_no1], 
            [Extent3].[price] AS [price1], 
            [Extent3].[base_price] AS [base_price9], 
            [Extent3].[sale_price] AS [sale_price1], 
            [Extent3].[vip_price] AS [vip_price1], 
            [Extent3].[scheme_price] AS [scheme_price1], 
            [Extent3].[vip_price2] AS [vip_price21], 
            [Extent3].[vip_price3] AS [vip_price31], 
            [Extent3].[vip_price4] AS [vip_price41], 
            [Extent3].[vip_price5] AS [vip_price51], 
            [Extent3].[sale_flag] AS [sale_flag1], 
            [Extent3].[base_price1] AS [base_price11], 
            [Extent3].[base_price2] AS [base_price21], 
            [Extent3].[base_price3] AS [base_price31], 
            [Extent3].[base_price4] AS [base_price41], 
            [Extent3].[base_price5] AS [base_price51], 
            [Extent3].[base_price6] AS [base_price61], 
            [Extent3].[base_price7] AS [base_price71], 
            [Extent3].[base_price8] AS [base_price81], 
            [Extent4].[item_no] AS [item_no2], 
            [Extent4].[branch_no] AS [branch_no1], 
            [Extent4].[avg_cost] AS [avg_cost], 
            [Project1].[trade_type] AS [trade_type],
            [Extent2].color_id,
            color.color_name,
            [Extent2].size_id,
            size.size_name,
            lining.lining_name,
            fabric.fabric_name,cls.item_clsname,bdd.item_brandname
            FROM     [dbo].[t_bd_item_info] AS [Extent1]
            INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
            LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4))) AND (SUBSTRING(@stockNo, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
            LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] LIKE @stockNo ESCAPE N'~') AND ([Extent1].[item_no] = [Extent4].[item_no])
LEFT JOIN t_bd_color_code color ON [Extent2].color_id=color.color_id
	        LEFT JOIN t_bd_size_code size ON [Extent2].size_id = size.size_id
	        LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	        LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
            LEFT JOIN dbo.t_bd_item_cls cls ON cls.item_clsno=[Extent1].item_clsno
            LEFT JOIN dbo.t_bd_item_brand bdd ON bdd.item_brand=[Extent1].item_brand
            LEFT OUTER JOIN  (SELECT 
                [Extent5].[trade_type] AS [trade_type]
                FROM [dbo].[t_bd_branch_info] AS [Extent5]
                WHERE @stockNo = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
        )  AS [Project2]
    )  AS [Project3] where 1=1 ";
            // @stockNo is used three ways in the query. It is a LIKE pattern with ~ as escape for
            // stock rows and the stock sum. Its first four characters pick the t_pc_branch_price
            // row, so "00010203" gives "0001". It must equal the number for t_bd_branch_info. Null
            // arguments become empty strings, so a null barcode matches only rows whose barcode is
            // empty. A pattern matching several branches adds one row per matching stock record.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@stockNo", stockNo ?? string.Empty),
                new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty)
            };

                #region  数据权限
                // Rights filtering runs only when this setting is on; otherwise every row passing
                // the later filters is returned whatever operator is passed in.
                if (sysSetSrv.UsePriceDataAuthorization())
            {
                    // Rights are looked up for curOperId; the result is enumerated by Count() here
                    // and again by Any() and the loop below.
                    var oRight = GrantSrv.GetDataRights(curOperId);
                    // An operator with no rights at all goes to the else branch, which appends
                    // 1=0, so the query returns no rows and the method returns an empty list.
                    if (oRight.Count() > 0)
                    {
                        // A single noRight entry anywhere in the list skips the whole loop, so no
                        // brand or category clause is added even when other entries carry lists.
                        if (!oRight.Any(e => e.dataRightType == DataRightType.noRight))   //该人员设置了单价数据权限
                        {
                            // Each qualifying entry appends its own AND clause, so entries combine
                            // by intersection: with two brand entries, an item must match both
                            // lists. Entries of other types, or with an empty typeList, add
                            // nothing.
                            foreach (var itemRight in oRight)
                            {
                                // Brand clauses depend on the brand_one_level_6bit setting, which
                                // is read once per brand entry with "0" passed as its default.
                                if (itemRight.dataRightType == DataRightType.brand && itemRight.typeList.Count() > 0)
                                {
                                    string brandLevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                    // The returned string is inserted into the SQL text as the
                                    // contents of IN (...), not sent as a parameter, so it has to
                                    // form a valid SQL value list.
                                    string brandStr = ListToString(itemRight.typeList);
                                    // Only the exact value "1" selects whole-code matching; any
                                    // other value, including the default "0", selects prefix
                                    // matching.
                                    if ("1".Equals(brandLevel))
                                    {
                                        // With the setting at "1", item_brand must equal one of
                                        // the listed codes in full.
                                        sql += string.Format(" and [Project3].item_brand in ({0})", brandStr);
                                    }
                                    else
                                    {
                                        // Otherwise the first one or two characters of item_brand
                                        // are compared with the list: item_brand "AB3" passes when
                                        // the list holds "A" or "AB", but not when it holds only
                                        // "AB3".
                                        sql += string.Format(" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", brandStr);
                                    }
                                }
                                // Category rights always use the prefix form, whatever the brand
                                // setting says.
                                if (itemRight.dataRightType == DataRightType.category && itemRight.typeList.Count() > 0)
                                {
                                    // Formatted the same way as the brand list and likewise
                                    // spliced into the SQL text, here into both IN lists of the
                                    // clause.
                                    string itemClsNoStr = ListToString(itemRight.typeList);
                                    // An item_clsno of "0102" passes when the list holds "0" or
                                    // "01"; longer list entries are not treated as prefixes.
                                    sql += string.Format(" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", itemClsNoStr);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The 1=0 clause keeps the query valid and still executed, but guarantees
                        // an empty DataTable.
                        sql += string.Format(" and 1=0");
                    }
                }
                #endregion
                
                #region 商品过滤
                // A null or empty lstItemNo adds no item filter, leaving only the barcode and sale
                // flag conditions.
                if (lstItemNo != null && lstItemNo.Count > 0)
                {
                    var itemNoNames = new List<string>();
                    // Each code gets its own numbered parameter, so codes never enter the SQL text
                    // themselves.
                    for (int i = 0; i < lstItemNo.Count; i++)
                    {
                        // Names run @itemNo0, @itemNo1 and so on, matching the list index.
                        string paramName = "@itemNo" + i;
                        itemNoNames.Add(paramName);
                        // Null entries are sent as empty strings, so they match only columns
                        // holding an empty string.
                        parameters.Add(new SqlParameter(paramName, lstItemNo[i] ?? string.Empty));
                    }
                    // For three codes this yields "@itemNo0,@itemNo1,@itemNo2", reused as the list
                    // for every IN in the clause below.
                    string itemCodes = string.Join(",", itemNoNames);
                    // A row passes when any one of item_no, item_subno, item_supcust, item_rem or
                    // item_barcode equals any listed code, so one list may mix these kinds of
                    // codes. Duplicate codes only repeat a value in the IN list and do not change
                    // the result.
                    sql += string.Format(" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", itemCodes);
                }


                // This condition is appended on every call, with or without an item list, so the
                // result only holds rows for the one barcode passed in.
                sql += " and [Project3].item_barcode = @itemBarcode";
                // Rows whose item sale_flag is 2 or 3 are dropped. Because != against NULL yields
                // unknown in SQL, rows with a null sale_flag are dropped as well. This tests the
                // item's own sale_flag, not the branch value sale_flag1 used for C3.
                sql += string.Format(" and [Project3].sale_flag !=2  and [Project3].sale_flag !=3 ", itemBarcode);


                // Repository is cast to DbContext to reach its Database, so a repository that is
                // not a DbContext throws InvalidCastException here. The whole result is loaded
                // into a DataTable before any mapping starts.
                var dt = EFExtensions.SqlQueryForDatatable(((DbContext)Repository).Database, sql, CommandType.Text, parameters.ToArray());
                // Filled in DataTable row order; the query has no ORDER BY, so that order is
                // whatever SQL Server returns.
                var list = new List<InnerItemInfo>();
                foreach (DataRow row in dt.Rows)
                {
                    // Columns are read by the aliases of the outermost SELECT, so renaming an
                    // alias there makes DataRow throw ArgumentException here. Only not_sale_days
                    // is converted inline: null or DBNull becomes "0", and other values go through
                    // Convert.ToInt16, which throws for non-integer text or values outside -32768
                    // to 32767.
                    var item = new InnerItemInfo()
                    {
                        item_no = SIConverter.TryStr((row["item_no"])),
                        item_name = SIConverter.TryStr((row["item_name"])),
                        item_subno = SIConverter.TryStr((row["item_subno"])),
                        item_size = SIConverter.TryStr((row["item_size"])),
                        price = SIConverter.TryDec(row["price"]),
                        item_sup_flag = SIConverter.TryStr((row["item_sup_flag"])),
                        item_barcode = SIConverter.TryStr((row["item_barcode"])),
                        item_rem = SIConverter.TryStr((row["item_rem"])),
                        item_supcust = SIConverter.TryStr((row["item_supcust"])),
                        item_clsno = SIConverter.TryStr((row["item_clsno"])),
                        item_brand = SIConverter.TryStr((row["item_brand"])),
                        unit_no = SIConverter.TryStr((row["unit_no"])),
                        valid_days = SIConverter.TryDec(row["valid_days"]),
                        pro_code1 = SIConverter.TryStr((row["pro_code1"])),
                        pro_code2 = SIConverter.TryStr((row["pro_code2"])),
                        pro_code3 = SIConverter.TryStr((row["pro_code3"])),
                        pro_code4 = SIConverter.TryStr((row["pro_code4"])),
                        pro_code5 = SIConverter.TryStr((row["pro_code5"])),
                        pro_code6 = SIConverter.TryStr((row["pro_code6"])),
                        main_supcust = SIConverter.TryStr((row["main_supcust"])),
                        purchase_spec = SIConverter.TryDec(row["purchase_spec"]),
                        shipment_spec = SIConverter.TryDec(row["shipment_spec"]),
                        purchase_tax = SIConverter.TryDec(row["purchase_tax"]),
                        sale_tax = SIConverter.TryDec(row["sale_tax"]),
                        combine_sta = SIConverter.TryStr(row["combine_sta"]),
                        item_stock = SIConverter.TryStr(row["item_stock"]),
                        status = SIConverter.TryStr(row["status"]),
                        try_flag = SIConverter.TryStr(row["try_flag"]),
                        stock_type = SIConverter.TryStr(row["stock_type"]),
                        product_area = SIConverter.TryStr(row["product_area"]),
                        package_ratio = SIConverter.TryInt(row["package_ratio"]),
                        not_sale_days = Convert.ToInt16(row["not_sale_days"] == null || row["not_sale_days"] == DBNull.Value ? "0" : row["not_sale_days"].ToString()),
                        item_picture = SIConverter.TryStr(row["item_picture"]),
                        fabric_no= SIConverter.TryStr(row["fabric_no"]),
                        lining_no= SIConverter.TryStr(row["lining_no"]),
                        color_id = SIConverter.TryStr(row["color_id"]),
                        color_name = SIConverter.TryStr(row["color_name"]),
                        size_id = SIConverter.TryStr(row["size_id"]),
                        size_name = SIConverter.TryStr(row["size_name"]),
                        lining_name = SIConverter.TryStr(row["lining_name"]),
                        fabric_name = SIConverter.TryStr(row["fabric_name"]),
                        item_brandname= SIConverter.TryStr(row["item_brandname"]),
                        item_clsname= SIConverter.TryStr(row["item_clsname"])
                    };
                    // Every row is added as its own object; nothing here merges rows that share an
                    // item_no, such as several matching stock records.
                    list.Add(item);
                }
                
                
                // The list is created before the loop, so a query with no matching rows, or one
                // hidden by 1=0, returns an empty list rather than null.
                return list;

                #endregion
            }
        #endregion
    }
}
