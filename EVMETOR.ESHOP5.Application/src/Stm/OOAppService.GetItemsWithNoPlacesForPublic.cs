/*
 * Loads item records for one stock location and one barcode by running a single hand-written SQL
 * query and copying each result row into an InnerItemInfo. The query text is built in a fixed
 * order. First comes the base select, which ends in "where 1=1". Then come brand and category
 * limits taken from the operator's data rights, but only when the system turns price data
 * authorization on. Then an optional match against a list of item numbers, and last a mandatory
 * equality on the barcode. Caller values travel as SqlParameter objects, while the data-right
 * lists are written into the query text itself.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ISHOP4.BLL;
using System.Data.Entity.Migrations;
using System.Data.Entity;
namespace EVMETOR.ESHOP5.Application.Stm {
    public partial class OOAppService : EVMETOR.ESHOP5.Application.Core.BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail> {

        /// <summary>
        /// Builds and runs the query for one call and returns one InnerItemInfo per matching row.
        /// stockNo plays three parts in the SQL: its first four characters select the branch price
        /// row, the whole value is a LIKE pattern for branch stock rows, and it must equal
        /// branch_no exactly to pick up that branch's trade type. curOperId is read only when data
        /// authorization is on. lstItemNo may be null or empty to skip its filter, and itemBarcode
        /// always limits the rows.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode) {

            // Three nested layers. The innermost joins item info to its barcodes with an inner
            // join, so an item with no barcode row never appears. The branch price, branch stock,
            // color, size, fabric, lining, class and brand tables are left-joined, so a missing
            // row gives NULLs rather than dropping the item. The trade type subquery is joined on
            // 1 = 1, which puts the same trade_type on every row, or NULL when no branch has that
            // exact number. The middle layer adds C1, the summed stock_qty of the item's matching
            // branch stock rows.
            var item = @"SELECT 1 AS [C1], 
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
            WHERE ([Extent6].[branch_no] LIKE @stock_no ESCAPE N'~') AND ([Extent6].[item_no] = [Project2].[item_no])) AS [C1]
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
            LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@stock_no, 0 + 1, 4))) AND (SUBSTRING(@stock_no, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
            LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] LIKE @stock_no ESCAPE N'~') AND ([Extent1].[item_no] = [Extent4].[item_no])
            LEFT JOIN t_bd_color_code color ON [Extent2].color_id=color.color_id
	        LEFT JOIN t_bd_size_code size ON [Extent2].size_id = size.size_id
	        LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	        LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
            LEFT JOIN dbo.t_bd_item_cls cls ON cls.item_clsno=[Extent1].item_clsno
            LEFT JOIN dbo.t_bd_item_brand bdd ON bdd.item_brand=[Extent1].item_brand
LEFT OUTER JOIN  (SELECT 
                [Extent5].[trade_type] AS [trade_type]
                FROM [dbo].[t_bd_branch_info] AS [Extent5]
                WHERE @stock_no = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
        )  AS [Project2]
    )  AS [Project3] where 1=1 ";
            // The filters below are added only when price data authorization is on. Because the
            // base query already ends in "where 1=1", every appended condition can start with
            // "and" no matter which ones came before it.
            if (this.sysSetSrv.UsePriceDataAuthorization()) {
                // Rights are fetched for the operator passed in, and the contents of this list
                // decide among the three cases below.
                var list = this.GrantSrv.GetDataRights(curOperId);
                // An empty rights list falls to the else branch, which blocks every row. A
                // non-empty list either filters by brand and category or, when a supplier right is
                // present, adds nothing at all.
                if (list.Count > 0) {
                    // If any right is of the Supplier type, the loop is skipped entirely and no
                    // brand or category condition is added, so that operator's rows are not
                    // limited by brand or category rights.
                    if (!list.Any((DataRight e) => { return e.dataRightType.Equals(DataRightType.Supplier); }))
                        foreach (var right in list) {
                            //商品品牌
                            if (right.dataRightType.Equals(DataRightType.Brand) && right.typeList.Count > 0) {
                                // Read with "0" as the second argument. Only the exact text "1"
                                // switches brand matching to comparing the whole code.
                                var brand_one_level_6bit = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The text ListToString returns from typeList is written between
                                // the parentheses of an IN list rather than passed as a parameter,
                                // so it must read as a valid SQL value list.
                                var brandIn = this.ListToString(right.typeList);
                                // The same brandIn text serves both matching styles; only the
                                // comparison on item_brand changes.
                                if ("1".Equals(brand_one_level_6bit)) {
                                    // Whole-code match: the item's brand code must appear in the
                                    // list exactly as stored.
                                    item += string.Format(@" and [Project3].item_brand in ({0})", brandIn);
                                }
                                else {
                                    // Prefix match: a brand passes if its first character or its
                                    // first two characters appear in the list. For example, with
                                    // '03' in the list, a brand code '0305' passes through its
                                    // two-character prefix. '0403' fails unless '0' or '04' is
                                    // also listed.
                                    item += string.Format(@" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", brandIn);
                                }

                            }
                            //商品类别
                            if (right.dataRightType.Equals(DataRightType.ItemCategory) && right.typeList.Count > 0) {
                                // Category rights use the same ListToString conversion as brand
                                // rights, and a right with an empty typeList adds no condition.
                                var clsIn = this.ListToString(right.typeList);
                                // Category codes always use the one- or two-character prefix test,
                                // with no system switch. Every right adds its own condition joined
                                // with "and", so when both a brand right and a category right
                                // exist, a row must satisfy each of them.
                                item += string.Format(@" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", clsIn);
                            }
                        }
                }
                else {
                    // No rights at all: "1=0" makes the query return no rows, so the method yields
                    // an empty list.
                    item += string.Format(@" and 1=0");
                }

            }

            // A null stockNo or itemBarcode is sent as an empty string rather than DBNull. With an
            // empty barcode, only rows whose barcode is the empty string can match the final
            // filter.
            var parameters = new List<SqlParameter> {
                new SqlParameter("@stock_no", (object)stockNo ?? string.Empty),
                new SqlParameter("@item_barcode", (object)itemBarcode ?? string.Empty)
            };

            // The item-number filter is skipped for a null or empty list, leaving the barcode and
            // any data-right conditions as the only row limits.
            if (lstItemNo != null && lstItemNo.Count > 0) {
                var itemNoNames = new List<string>();
                for (int i = 0; i < lstItemNo.Count; i++) {
                    // Each list entry gets its own numbered parameter, @item_no0, @item_no1 and so
                    // on, and a null entry is sent as an empty string.
                    var name = "@item_no" + i;
                    itemNoNames.Add(name);
                    parameters.Add(new SqlParameter(name, (object)lstItemNo[i] ?? string.Empty));
                }
                // Example: a list of three entries gives "@item_no0,@item_no1,@item_no2", and the
                // same text is reused in each of the five IN lists below.
                var listBarcode = string.Join(",", itemNoNames);
                // A row passes when any one of item_no, item_subno, item_supcust, item_rem or
                // item_barcode equals one of the given values. A single list can therefore match
                // rows through any of these five columns.
                item += string.Format(@" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", listBarcode);
            }

            // This condition is always appended last, so every returned row carries exactly the
            // barcode passed in, on top of any filter added above.
            item += @" and [Project3].item_barcode = @item_barcode";
            // The repository is cast to DbContext to reach Database, and the cast throws
            // InvalidCastException if the repository is not one. All parameters, including the
            // numbered item parameters, are passed in one array.
            var result = ((DbContext)this.Repository).Database.SqlQueryForDatatable(item, CommandType.Text, parameters.ToArray());
            var lstBarcode = new List<InnerItemInfo>();
            // One InnerItemInfo is built per row, in whatever order the database returns them,
            // since the query has no ORDER BY.
            foreach (DataRow r in result.Rows) {
                InnerItemInfo barcode = new InnerItemInfo();
                // Most fields read the column of the same name. Price is the exception and reads
                // the computed C4 column.
                barcode.item_no = SIConverter.TryStr(r["item_no"]);
                barcode.item_name = SIConverter.TryStr(r["item_name"]);
                barcode.item_subno = SIConverter.TryStr(r["item_subno"]);
                barcode.item_size = SIConverter.TryStr(r["item_size"]);
                // C4 rule: a row has no branch price when branch_no and item_no1 are both NULL. In
                // that case, or when the branch row's price is NULL, the item's own price is used,
                // except that a trade type of exactly '8' forces 0. Otherwise the branch price
                // wins. Example: with item price 20 and no branch row, trade type '8' gives 0 and
                // trade type '1' gives 20. A branch row with price 18 gives 18 whatever the trade
                // type.
                barcode.price = SIConverter.TryDec(r["C4"]);
                barcode.item_sup_flag = SIConverter.TryStr(r["item_sup_flag"]);
                // Because of the final filter, this always equals the itemBarcode argument, or the
                // empty string when the argument was null.
                barcode.item_barcode = SIConverter.TryStr(r["item_barcode"]);
                barcode.item_rem = SIConverter.TryStr(r["item_rem"]);
                barcode.item_supcust = SIConverter.TryStr(r["item_supcust"]);
                barcode.item_clsno = SIConverter.TryStr(r["item_clsno"]);
                barcode.item_brand = SIConverter.TryStr(r["item_brand"]);
                barcode.unit_no = SIConverter.TryStr(r["unit_no"]);
                // valid_days and the spec and tax fields go through TryDec, text columns through
                // TryStr, and package_ratio through TryInt.
                barcode.valid_days = SIConverter.TryDec(r["valid_days"]);
                barcode.pro_code1 = SIConverter.TryStr(r["pro_code1"]);
                barcode.pro_code2 = SIConverter.TryStr(r["pro_code2"]);
                barcode.pro_code3 = SIConverter.TryStr(r["pro_code3"]);
                barcode.pro_code4 = SIConverter.TryStr(r["pro_code4"]);
                barcode.pro_code5 = SIConverter.TryStr(r["pro_code5"]);
                barcode.pro_code6 = SIConverter.TryStr(r["pro_code6"]);
                barcode.main_supcust = SIConverter.TryStr(r["main_supcust"]);
                barcode.purchase_spec = SIConverter.TryDec(r["purchase_spec"]);
                barcode.shipment_spec = SIConverter.TryDec(r["shipment_spec"]);
                barcode.purchase_tax = SIConverter.TryDec(r["purchase_tax"]);
                barcode.sale_tax = SIConverter.TryDec(r["sale_tax"]);
                barcode.combine_sta = SIConverter.TryStr(r["combine_sta"]);
                barcode.item_stock = SIConverter.TryStr(r["item_stock"]);
                barcode.status = SIConverter.TryStr(r["status"]);
                barcode.try_flag = SIConverter.TryStr(r["try_flag"]);
                barcode.stock_type = SIConverter.TryStr(r["stock_type"]);
                barcode.product_area = SIConverter.TryStr(r["product_area"]);
                barcode.package_ratio = SIConverter.TryInt(r["package_ratio"]);
                // not_sale_days is converted directly. A NULL becomes "0" and then 0, but text
                // that does not parse as a 16-bit integer, or lies outside -32768 to 32767, makes
                // Convert.ToInt16 throw and ends the whole method.
                barcode.not_sale_days = Convert.ToInt16(r["not_sale_days"] == null || r["not_sale_days"] == DBNull.Value ? "0" : r["not_sale_days"].ToString());
                barcode.item_picture = SIConverter.TryStr(r["item_picture"]);
                barcode.fabric_no = SIConverter.TryStr(r["fabric_no"]);
                barcode.lining_no = SIConverter.TryStr(r["lining_no"]);
                // color_id and size_id come from the barcode row, while their names come from
                // left-joined lookup tables. A name is NULL in the row when no lookup row matched.
                barcode.color_id = SIConverter.TryStr(r["color_id"]);
                barcode.color_name = SIConverter.TryStr(r["color_name"]);
                barcode.size_id = SIConverter.TryStr(r["size_id"]);
                barcode.size_name = SIConverter.TryStr(r["size_name"]);
                barcode.lining_name = SIConverter.TryStr(r["lining_name"]);
                barcode.fabric_name = SIConverter.TryStr(r["fabric_name"]);
                barcode.item_brandname = SIConverter.TryStr(r["item_brandname"]);
                barcode.item_clsname = SIConverter.TryStr(r["item_clsname"]);
                // Each row is added as soon as it is mapped. An exception in any field leaves the
                // loop and the method, so no partial list is returned.
                lstBarcode.Add(barcode);

            }
            // The list is empty when no row matched, and it is never null.
            return lstBarcode;
        }
    }
}
