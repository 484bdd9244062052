/*
 * Looks up item master rows for one branch code and one barcode, and returns them as a list of
 * InnerItemInfo objects. A single fixed SQL text joins the item table with its barcodes, branch
 * prices, branch trade type, brand names, base-code labels and branch stock totals. It ends in
 * "where 1=1" so that later steps can append " and ..." clauses in any combination. The clauses
 * are added in a fixed order: the operator's brand and category data rights when the price
 * data-authority setting is on, then an optional list of item keys, then the barcode, which is
 * always applied. Caller values travel as SqlParameter objects collected beside the text, while
 * the data-right lists are spliced into the text itself; the query then runs once and each
 * returned row is copied field by field.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;



namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 缺货登记需要使用的功能
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="curOperId"></param>
        /// <param name="lstItemNo"></param>
        /// <param name="itemBarcode"></param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // Four nested projections: the innermost starts from t_bd_item_info and outer-joins
            // barcodes, the t_pc_branch_price row for the first four characters of @stockNo, the
            // trade_type of the t_bd_branch_info row whose branch_no is all of @stockNo (ON 1=1
            // gives that value to every item), the brand name and t_bd_base_code labels; the
            // middle layers add stock_qty sums over branches LIKE @stockNo. Items missing any
            // joined row still appear, with NULLs, and an item with several barcodes gives one row
            // each. The outermost alias C2 is the barcode with NULL turned into N'', not the inner
            // stock sum also named C2.
            string tmpSql = @"SELECT 
    1 AS [C1], 
    [Project4].[item_no] AS [item_no], 
    [Project4].[item_name] AS [item_name], 
    [Project4].[item_subno] AS [item_subno], 
    [Project4].[item_size] AS [item_size], 
    [Project4].[price] AS [price], 
    [Project4].[item_sup_flag] AS [item_sup_flag], 
    CASE WHEN ([Project4].[item_barcode] IS NULL) THEN N'' ELSE [Project4].[item_barcode] END AS [C2], 
    [Project4].[item_rem] AS [item_rem], 
    [Project4].[item_supcust] AS [item_supcust], 
    [Project4].[item_clsno] AS [item_clsno], 
    [Project4].[item_brand] AS [item_brand], 
    [Project4].[item_brandname] AS [item_brandname], 
    [Project4].[unit_no] AS [unit_no], 
    [Project4].[valid_days] AS [valid_days], 
    CASE WHEN (([Project4].[type_no] IS NULL) AND ([Project4].[code_id] IS NULL)) THEN N'' ELSE [Project4].[code_name] END AS [C3], 
    CASE WHEN (([Project4].[type_no1] IS NULL) AND ([Project4].[code_id1] IS NULL)) THEN N'' ELSE [Project4].[code_name1] END AS [C4], 
    CASE WHEN (([Project4].[type_no2] IS NULL) AND ([Project4].[code_id2] IS NULL)) THEN N'' ELSE [Project4].[code_name2] END AS [C5], 
    CASE WHEN (([Project4].[type_no3] IS NULL) AND ([Project4].[code_id3] IS NULL)) THEN N'' ELSE [Project4].[code_name3] END AS [C6], 
    CASE WHEN (([Project4].[type_no4] IS NULL) AND ([Project4].[code_id4] IS NULL)) THEN N'' ELSE [Project4].[code_name4] END AS [C7], 
    CASE WHEN (([Project4].[type_no5] IS NULL) AND ([Project4].[code_id5] IS NULL)) THEN N'' ELSE [Project4].[code_name5] END AS [C8], 
    [Project4].[main_supcust] AS [main_supcust], 
    [Project4].[purchase_spec] AS [purchase_spec], 
    [Project4].[shipment_spec] AS [shipment_spec], 
    [Project4].[purchase_tax] AS [purchase_tax], 
    [Project4].[sale_tax] AS [sale_tax], 
    [Project4].[combine_sta] AS [combine_sta], 
    [Project4].[item_stock] AS [item_stock], 
    [Project4].[status] AS [status], 
    [Project4].[try_flag] AS [try_flag], 
    [Project4].[stock_type] AS [stock_type], 
    [Project4].[product_area] AS [product_area], 
    [Project4].[package_ratio] AS [package_ratio], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN N'' ELSE [Project4].[branch_no] END AS [C9], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN N'' WHEN ([Project4].[sale_flag1] IS NULL) THEN [Project4].[sale_flag] ELSE [Project4].[sale_flag1] END AS [C10], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project4].[trade_type]) AND ([Project4].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project4].[price] END WHEN ([Project4].[price1] IS NULL) THEN CASE WHEN ((N'8' = [Project4].[trade_type]) AND ([Project4].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project4].[price] END ELSE [Project4].[price1] END AS [C11], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project4].[trade_type]) AND ([Project4].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project4].[base_price] END WHEN ([Project4].[base_price9] IS NULL) THEN [Project4].[base_price] ELSE [Project4].[base_price9] END AS [C12], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN CASE WHEN ((N'8' = [Project4].[trade_type]) AND ([Project4].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Project4].[sale_price] END WHEN ([Project4].[sale_price1] IS NULL) THEN [Project4].[sale_price] ELSE [Project4].[sale_price1] END AS [C13], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[vip_price1] IS NULL) THEN [Project4].[vip_price] ELSE [Project4].[vip_price1] END AS [C14], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[scheme_price1] IS NULL) THEN [Project4].[scheme_price] ELSE [Project4].[scheme_price1] END AS [C15], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[vip_price21] IS NULL) THEN [Project4].[vip_price2] ELSE [Project4].[vip_price21] END AS [C16], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[vip_price31] IS NULL) THEN [Project4].[vip_price3] ELSE [Project4].[vip_price31] END AS [C17], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[vip_price41] IS NULL) THEN [Project4].[vip_price4] ELSE [Project4].[vip_price41] END AS [C18], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[vip_price51] IS NULL) THEN [Project4].[vip_price5] ELSE [Project4].[vip_price51] END AS [C19], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price11] IS NULL) THEN [Project4].[base_price1] ELSE [Project4].[base_price11] END AS [C20], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price21] IS NULL) THEN [Project4].[base_price2] ELSE [Project4].[base_price21] END AS [C21], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price31] IS NULL) THEN [Project4].[base_price3] ELSE [Project4].[base_price31] END AS [C22], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price41] IS NULL) THEN [Project4].[base_price4] ELSE [Project4].[base_price41] END AS [C23], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price51] IS NULL) THEN [Project4].[base_price5] ELSE [Project4].[base_price51] END AS [C24], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price61] IS NULL) THEN [Project4].[base_price6] ELSE [Project4].[base_price61] END AS [C25], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price71] IS NULL) THEN [Project4].[base_price7] ELSE [Project4].[base_price71] END AS [C26], 
    CASE WHEN (([Project4].[branch_no] IS NULL) AND ([Project4].[item_no1] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Project4].[base_price81] IS NULL) THEN [Project4].[base_price8] ELSE [Project4].[base_price81] END AS [C27], 
    CASE WHEN ([Project4].[C1] IS NULL) THEN cast(0 as decimal(18)) ELSE [Project4].[C2] END AS [C28], 
    cast(0 as decimal(18)) AS [C29], 
    [Project4].[not_sale_days] AS [not_sale_days], 
    N'' AS [C30], 
    N'' AS [C31], 
    [Project4].[lining_no] AS [lining_no], 
    [Project4].[fabric_no] AS [fabric_no], 
    [Project4].[item_picture] AS [item_picture]
    FROM ( SELECT 
        [Project3].[item_no] AS [item_no], 
        [Project3].[item_subno] AS [item_subno], 
        [Project3].[item_name] AS [item_name], 
        [Project3].[item_clsno] AS [item_clsno], 
        [Project3].[item_brand] AS [item_brand], 
        [Project3].[unit_no] AS [unit_no], 
        [Project3].[item_size] AS [item_size], 
        [Project3].[price] AS [price], 
        [Project3].[base_price] AS [base_price], 
        [Project3].[sale_price] AS [sale_price], 
        [Project3].[vip_price] AS [vip_price], 
        [Project3].[combine_sta] AS [combine_sta], 
        [Project3].[status] AS [status], 
        [Project3].[sale_flag] AS [sale_flag], 
        [Project3].[purchase_tax] AS [purchase_tax], 
        [Project3].[sale_tax] AS [sale_tax], 
        [Project3].[purchase_spec] AS [purchase_spec], 
        [Project3].[shipment_spec] AS [shipment_spec], 
        [Project3].[item_supcust] AS [item_supcust], 
        [Project3].[main_supcust] AS [main_supcust], 
        [Project3].[item_sup_flag] AS [item_sup_flag], 
        [Project3].[item_stock] AS [item_stock], 
        [Project3].[item_rem] AS [item_rem], 
        [Project3].[scheme_price] AS [scheme_price], 
        [Project3].[vip_price2] AS [vip_price2], 
        [Project3].[vip_price3] AS [vip_price3], 
        [Project3].[vip_price4] AS [vip_price4], 
        [Project3].[vip_price5] AS [vip_price5], 
        [Project3].[valid_days] AS [valid_days], 
        [Project3].[product_area] AS [product_area], 
        [Project3].[item_picture] AS [item_picture], 
        [Project3].[base_price1] AS [base_price1], 
        [Project3].[base_price2] AS [base_price2], 
        [Project3].[base_price3] AS [base_price3], 
        [Project3].[base_price4] AS [base_price4], 
        [Project3].[base_price5] AS [base_price5], 
        [Project3].[base_price6] AS [base_price6], 
        [Project3].[base_price7] AS [base_price7], 
        [Project3].[base_price8] AS [base_price8], 
        [Project3].[try_flag] AS [try_flag], 
        [Project3].[stock_type] AS [stock_type], 
        [Project3].[not_sale_days] AS [not_sale_days], 
        [Project3].[package_ratio] AS [package_ratio], 
        [Project3].[fabric_no] AS [fabric_no], 
        [Project3].[lining_no] AS [lining_no], 
        [Project3].[item_barcode] AS [item_barcode], 
        [Project3].[branch_no] AS [branch_no], 
        [Project3].[item_no1] AS [item_no1], 
        [Project3].[price1] AS [price1], 
        [Project3].[base_price9] AS [base_price9], 
        [Project3].[sale_price1] AS [sale_price1], 
        [Project3].[vip_price1] AS [vip_price1], 
        [Project3].[scheme_price1] AS [scheme_price1], 
        [Project3].[vip_price21] AS [vip_price21], 
        [Project3].[vip_price31] AS [vip_price31], 
        [Project3].[vip_price41] AS [vip_price41], 
        [Project3].[vip_price51] AS [vip_price51], 
        [Project3].[sale_flag1] AS [sale_flag1], 
        [Project3].[base_price11] AS [base_price11], 
        [Project3].[base_price21] AS [base_price21], 
        [Project3].[base_price31] AS [base_price31], 
        [Project3].[base_price41] AS [base_price41], 
        [Project3].[base_price51] AS [base_price51], 
        [Project3].[base_price61] AS [base_price61], 
        [Project3].[base_price71] AS [base_price71], 
        [Project3].[base_price81] AS [base_price81], 
        [Project3].[trade_type] AS [trade_type], 
        [Project3].[item_brandname] AS [item_brandname], 
        [Project3].[type_no] AS [type_no], 
        [Project3].[code_id] AS [code_id], 
        [Project3].[code_name] AS [code_name], 
        [Project3].[type_no1] AS [type_no1], 
        [Project3].[code_id1] AS [code_id1], 
        [Project3].[code_name1] AS [code_name1], 
        [Project3].[type_no2] AS [type_no2], 
        [Project3].[code_id2] AS [code_id2], 
        [Project3].[code_name2] AS [code_name2], 
        [Project3].[type_no3] AS [type_no3], 
        [Project3].[code_id3] AS [code_id3], 
        [Project3].[code_name3] AS [code_name3], 
        [Project3].[type_no4] AS [type_no4], 
        [Project3].[code_id4] AS [code_id4], 
        [Project3].[code_name4] AS [code_name4], 
        [Project3].[type_no5] AS [type_no5], 
        [Project3].[code_id5] AS [code_id5], 
        [Project3].[code_name5] AS [code_name5], 
        [Project3].[C1] AS [C1], 
        (SELECT 
            SUM([Extent13].[stock_qty]) AS [A1]
            FROM [dbo].[t_im_branch_stock] AS [Extent13]
            WHERE ([Extent13].[branch_no] LIKE @stockNo ESCAPE N'~') AND ([Extent13].[item_no] = [Project3].[item_no])) AS [C2]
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
            [Project2].[trade_type] AS [trade_type], 
            [Project2].[item_brandname] AS [item_brandname], 
            [Project2].[type_no] AS [type_no], 
            [Project2].[code_id] AS [code_id], 
            [Project2].[code_name] AS [code_name], 
            [Project2].[type_no1] AS [type_no1], 
            [Project2].[code_id1] AS [code_id1], 
            [Project2].[code_name1] AS [code_name1], 
            [Project2].[type_no2] AS [type_no2], 
            [Project2].[code_id2] AS [code_id2], 
            [Project2].[code_name2] AS [code_name2], 
            [Project2].[type_no3] AS [type_no3], 
            [Project2].[code_id3] AS [code_id3], 
            [Project2].[code_name3] AS [code_name3], 
            [Project2].[type_no4] AS [type_no4], 
            [Project2].[code_id4] AS [code_id4], 
            [Project2].[code_name4] AS [code_name4], 
            [Project2].[type_no5] AS [type_no5], 
            [Project2].[code_id5] AS [code_id5], 
            [Project2].[code_name5] AS [code_name5], 
            (SELECT 
                SUM([Extent12].[stock_qty]) AS [A1]
                FROM [dbo].[t_im_branch_stock] AS [Extent12]
                WHERE ([Extent12].[branch_no] LIKE @stockNo ESCAPE N'~') AND ([Extent12].[item_no] = [Project2].[item_no])) AS [C1]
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
                [Project1].[trade_type] AS [trade_type], 
                [Extent5].[item_brandname] AS [item_brandname], 
                [Extent6].[type_no] AS [type_no], 
                [Extent6].[code_id] AS [code_id], 
                [Extent6].[code_name] AS [code_name], 
                [Extent7].[type_no] AS [type_no1], 
                [Extent7].[code_id] AS [code_id1], 
                [Extent7].[code_name] AS [code_name1], 
                [Extent8].[type_no] AS [type_no2], 
                [Extent8].[code_id] AS [code_id2], 
                [Extent8].[code_name] AS [code_name2], 
                [Extent9].[type_no] AS [type_no3], 
                [Extent9].[code_id] AS [code_id3], 
                [Extent9].[code_name] AS [code_name3], 
                [Extent10].[type_no] AS [type_no4], 
                [Extent10].[code_id] AS [code_id4], 
                [Extent10].[code_name] AS [code_name4], 
                [Extent11].[type_no] AS [type_no5], 
                [Extent11].[code_id] AS [code_id5], 
                [Extent11].[code_name] AS [code_name5]
                FROM           [dbo].[t_bd_item_info] AS [Extent1]
                LEFT OUTER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
                LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4))) AND (SUBSTRING(@stockNo, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
                LEFT OUTER JOIN  (SELECT 
                    [Extent4].[trade_type] AS [trade_type]
                    FROM [dbo].[t_bd_branch_info] AS [Extent4]
                    WHERE @stockNo = [Extent4].[branch_no] ) AS [Project1] ON 1 = 1
                LEFT OUTER JOIN [dbo].[t_bd_item_brand] AS [Extent5] ON [Extent1].[item_brand] = [Extent5].[item_brand]
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent6] ON (N'S1' = [Extent6].[type_no]) AND ([Extent1].[pro_code1] = [Extent6].[code_id])
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent7] ON (N'S2' = [Extent7].[type_no]) AND ([Extent1].[pro_code2] = [Extent7].[code_id])
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent8] ON (N'S3' = [Extent8].[type_no]) AND ([Extent1].[pro_code3] = [Extent8].[code_id])
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent9] ON (N'S2' = [Extent9].[type_no]) AND ([Extent1].[pro_code2] = [Extent9].[code_id])
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent10] ON (N'S5' = [Extent10].[type_no]) AND ([Extent1].[pro_code5] = [Extent10].[code_id])
                LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent11] ON (N'S6' = [Extent11].[type_no]) AND ([Extent1].[pro_code6] = [Extent11].[code_id])
            )  AS [Project2]
        )  AS [Project3]
    )  AS [Project4] where 1=1 ";
            // @stockNo is the only parameter the base query needs, and it feeds every join and
            // subquery above. A null code is sent as an empty string because ADO.NET treats an
            // SqlParameter whose Value is null as not supplied, and the command would fail. With
            // an empty code, only branch rows whose branch_no is empty can match, so the branch
            // price and trade_type columns normally come back NULL. In the stock sums the code is
            // a LIKE pattern with ~ as escape, so % or _ inside it act as wildcards.
            var sqlParams = new List<SqlParameter> { new SqlParameter("@stockNo", stockNo ?? string.Empty) };

            //判断商品参数p3_data_authority：（简称：商品单据数据权限）是否启用商品过滤权限点：N不启用，Y启用
            if (this.sysSetSrv.UsePriceDataAuthorization())
            {
                //有效的数据权限,返回[{type,List<string>数据权限（多个）}，{}，{}..]
                List<DataRight> drl = GrantSrv.GetDataRights(curOperId);

                // Reached only when the price data-authority setting is on. A non-empty rights
                // list is applied below unless any entry is of the special type; in that case no
                // brand or category clause is added and every item stays visible. An empty list
                // falls to the else branch, which removes all rows.
                if (drl.Count > 0)
                {
                    //不能同时具有特别授权 与 普通授权,优先取特别授权
                    if (!drl.Any(e => e.dataRightType == DataRightType.special))
                    {
                        // Each qualifying right appends its own AND clause, so the conditions
                        // intersect: with one brand right and one category right, an item must
                        // pass both. Rights of any other type, and rights whose typeList is empty,
                        // add nothing.
                        foreach (DataRight data in drl)
                        {
                            // The rights list is turned into text by ListToString and placed
                            // inside IN ( ) as it stands, not as parameters, so that text must
                            // already be a valid SQL value list. Which part of item_brand is
                            // compared depends on the setting read next, which is read again for
                            // each brand right.
                            if (data.dataRightType == DataRightType.brand && data.typeList.Count > 0)
                            {
                                // Read with default "0". Only the exact text "1" selects the
                                // whole-code comparison below; every other value, including the
                                // default and "2", uses the one- and two-character prefix test.
                                string tmpBrand6Bit = base.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");//品牌是否取6位(2)
                                //(1.简称：业务数据用品牌是否取前6位 2.索引：brand_one_level_6bit 3.类型：商品资料 4.默认值：0 (1代表取前6位 ；2代表取前两位 )
                                string tmpBrand = base.ListToString(data.typeList);
                                // With "1", the full item_brand must equal a listed value.
                                // Otherwise an item passes when its first character or its first
                                // two characters equal a listed value: for listed values 0 and 12,
                                // brands 05 and 123 pass but brand 21 does not. The same list text
                                // is used for both prefix tests.
                                if ("1".Equals(tmpBrand6Bit))
                                {
                                    //前6位
                                    tmpSql += string.Format(" and [Project4].item_brand in ({0})", tmpBrand);
                                }
                                else
                                {
                                    //前两位
                                    tmpSql += string.Format(" and ( SUBSTRING([Project4].item_brand,1,1) in ({0})  or  SUBSTRING([Project4].item_brand,1,2) in ({0}))", tmpBrand);
                                }
                            }
                            // Category rights need no setting and always use the prefix test on
                            // item_clsno: a right for 01 admits class 0105 but not 0201, and a
                            // right for the single character 0 admits every class starting with 0.
                            if (data.dataRightType == DataRightType.category && data.typeList.Count > 0)
                            {
                                // Like the brand list, this text goes inside both IN ( ) groups
                                // unchanged, so it must be a valid SQL value list.
                                string tmpClsNo = base.ListToString(data.typeList);
                                tmpSql += string.Format(" and (  SUBSTRING([Project4].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project4].item_clsno,1,2) in ({0}))", tmpClsNo);
                            }
                        }
                    }
                }
                else
                {
                    // The setting is on but the operator has no data rights at all, so 1=0 makes
                    // the query return no rows and the method an empty list.
                    tmpSql += string.Format(" and 1=0");
                }
            }

            // A null or empty list adds no key filter. Otherwise an item row passes when any one
            // of five columns equals any listed value.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // Builds the placeholder list from positions: three keys give
                // "@itemNo0,@itemNo1,@itemNo2". The values are bound separately below, so the keys
                // themselves never enter the SQL text.
                var srcItemNos = string.Join(",", lstItemNo.Select((itemNo, index) => "@itemNo" + index));
                for (int index = 0; index < lstItemNo.Count; index++)
                {
                    // Names must match the placeholders index for index. A null key is bound as an
                    // empty string so that the parameter still counts as supplied.
                    sqlParams.Add(new SqlParameter("@itemNo" + index, lstItemNo[index] ?? string.Empty));
                }
                // The same placeholder list is reused for item_no, item_subno, item_supcust,
                // item_rem and the raw item_barcode, so a key given as any of these finds the
                // item. item_barcode here is the joined column, which is NULL when the item has no
                // barcode row, and NULL never matches IN.
                tmpSql += string.Format(" and ([Project4].item_no in ({0}) or [Project4].item_subno in ({0}) or [Project4].item_supcust in ({0}) or [Project4].item_rem in ({0}) or [Project4].item_barcode in ({0}))", srcItemNos);
            }

            // Always appended, after any key filter. It compares the raw joined barcode, so items
            // without a barcode row never match, and a null itemBarcode, sent as an empty string,
            // matches only rows whose stored barcode is empty. Of an item's several barcode rows,
            // only the one equal to itemBarcode survives.
            tmpSql += " and [Project4].item_barcode = @itemBarcode";
            // SqlClient binds parameters by name, so adding this one last, after the key
            // parameters, does not affect matching.
            sqlParams.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));


            // Runs the finished text once with every collected parameter. The column names read
            // below are the aliases of the outermost SELECT; a renamed or missing alias makes the
            // DataRow indexer throw.
            var addItems = this.Repository.Database.SqlQueryForDatatable(tmpSql, CommandType.Text, sqlParams.ToArray());

            // An empty result table gives an empty list, not null.
            var result = new List<InnerItemInfo>();
            // Rows are copied in the order the table holds them; the query has no ORDER BY, so
            // that order is whatever SQL Server returns.
            foreach (DataRow item in addItems.Rows)
            {
                // Each row becomes a new InnerItemInfo filled through the project's TryStr, TryDec
                // and TryInt helpers, one assignment per alias.
                var tmpItem = new InnerItemInfo();
                tmpItem.item_no = item["item_no"].TryStr();
                tmpItem.item_name = item["item_name"].TryStr();
                tmpItem.item_subno = item["item_subno"].TryStr();
                tmpItem.item_size = item["item_size"].TryStr();
                // price is the item table's own price column, not the branch price joined from
                // t_pc_branch_price.
                tmpItem.price = item["price"].TryDec();
                tmpItem.item_sup_flag = item["item_sup_flag"].TryStr();
                // Reads alias C2, the barcode that the query has already turned from NULL into an
                // empty string, rather than the raw item_barcode used in the filters.
                tmpItem.item_barcode = item["C2"].TryStr();
                tmpItem.item_rem = item["item_rem"].TryStr();
                tmpItem.item_supcust = item["item_supcust"].TryStr();
                // item_clsno and item_brand are the same columns the category and brand data
                // rights filtered on above.
                tmpItem.item_clsno = item["item_clsno"].TryStr();
                tmpItem.item_brand = item["item_brand"].TryStr();
                tmpItem.unit_no = item["unit_no"].TryStr();
                tmpItem.valid_days = item["valid_days"].TryDec();
                tmpItem.main_supcust = item["main_supcust"].TryStr();
                tmpItem.purchase_spec = item["purchase_spec"].TryDec();
                tmpItem.shipment_spec = item["shipment_spec"].TryDec();
                tmpItem.purchase_tax = item["purchase_tax"].TryDec();
                tmpItem.sale_tax = item["sale_tax"].TryDec();
                tmpItem.combine_sta = item["combine_sta"].TryStr();
                tmpItem.item_stock = item["item_stock"].TryStr();
                tmpItem.status = item["status"].TryStr();
                tmpItem.try_flag = item["try_flag"].TryStr();
                tmpItem.stock_type = item["stock_type"].TryStr();
                tmpItem.product_area = item["product_area"].TryStr();
                // package_ratio is read as an integer, unlike the spec and tax columns around it,
                // which are read as decimals.
                tmpItem.package_ratio = item["package_ratio"].TryInt();
                // A NULL is turned into "0" before conversion. Any other value goes through its
                // text form, which must be a whole number within Int16 range, -32768 to 32767;
                // otherwise Convert.ToInt16 throws and the whole call fails.
                tmpItem.not_sale_days = Convert.ToInt16(item["not_sale_days"] == null || item["not_sale_days"] == DBNull.Value ? "0" : item["not_sale_days"].ToString());
                tmpItem.item_picture = item["item_picture"].TryStr();
                tmpItem.fabric_no = item["fabric_no"].TryStr();
                tmpItem.lining_no = item["lining_no"].TryStr();

                result.Add(tmpItem);
            }
            // One entry per returned row, so an item can appear more than once only if the joins
            // above produced several rows for it.
            return result;
        }
    }
}
