/*
 * Looks up the item rows for one barcode at a given stock location, narrowed by the operator's
 * data rights and an optional list of item keys. GetItemsWithNoPlacesForPublic builds one raw SQL
 * text that joins item master data with barcodes, branch prices, branch stock, the branch trade
 * type and the colour, size, fabric, lining, class and brand name tables. It then appends filters
 * in a fixed order: data-right clauses, the optional item-key clause, and finally the required
 * barcode match. Caller values travel as SqlParameters, while data-right codes are written into
 * the text itself. The resulting DataTable is copied row by row into new InnerItemInfo objects,
 * which are returned as a list.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns every item/barcode row that matches itemBarcode at stockNo and passes the
        /// operator's data rights, optionally narrowed by lstItemNo. The list is new on each call
        /// and is empty when nothing matches. It can hold several entries for the same barcode when
        /// the stock or branch joins find more than one row.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId
           , List<string> lstItemNo, string itemBarcode)
        {
            // Collects the parameters in the order they are created. @stockNo comes first because
            // the base query text refers to it in several places, and the item and barcode
            // parameters are appended later as their filters are added.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null stockNo is sent as an empty string, so SUBSTRING yields '' rather than NULL
            // and the branch price join compares branch_no to ''. @stockNo is also used as a LIKE
            // pattern, so any % or _ it contains acts as a wildcard in the stock joins, with '~'
            // as the escape character.
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));
            // Three nested SELECTs. The innermost one inner-joins items to barcodes, so an item
            // without a barcode row never appears. It left-joins the branch price row whose
            // branch_no is the first four characters of @stockNo (stockNo '000101' uses '0001'),
            // the stock rows whose branch_no matches @stockNo by LIKE, and the trade_type of the
            // branch equal to @stockNo through ON 1=1. Each extra matching stock or branch row
            // repeats the item's row. The outer level prefers branch prices over item prices,
            // giving 0 for several prices when trade_type is '8' and no branch price exists. The
            // closing where 1=1 lets every later filter begin with ' and'.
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

            //查询权限
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                //是否需要品牌过滤,CLSANDBRAND
                List<DataRight> drL = GrantSrv.GetDataRights(curOperId);
                // An operator with no data rights at all reaches the else branch and gets an
                // always-false condition. So once price data authorization is on, such an operator
                // sees no items at all.
                if (drL.Count > 0)
                {
                    // A single CLSANDBRAND right anywhere in the list skips all class and brand
                    // filtering, even when BRAND or CLASS rights are present as well.
                    if (!drL.Any(e => e.dataRightType == DataRightType.CLSANDBRAND))
                    {
                        // Each BRAND or CLASS right with a non-empty typeList adds its own AND
                        // clause, so two such rights must both be satisfied. Rights of any other
                        // type, and rights with empty lists, add nothing.
                        foreach (DataRight dr in drL)
                        {
                            //不包含分类权限
                            if (DataRightType.BRAND == dr.dataRightType && dr.typeList.Count > 0)
                            {
                                //需要进行品牌过滤
                                string clslevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The text returned by ListToString goes straight into IN (...)
                                // rather than through a parameter, so it must already form a valid
                                // SQL value list.
                                string lst = ListToString(dr.typeList);
                                // The setting defaults to "0" when it is not set. Only the exact
                                // string "1" switches to whole-code brand matching; every other
                                // value falls through to prefix matching.
                                if ("1".Equals(clslevel))
                                {
                                    //启用品牌6位长度
                                    sql += string.Format(" and [Project3].item_brand in ({0})", lst);
                                }
                                else
                                {
                                    // Prefix matching: a brand passes when its first one or two
                                    // characters appear in the list. For example, brand 'AB12'
                                    // passes for a list holding 'A' or 'AB', but not for one
                                    // holding only 'AB1'.
                                    sql += string.Format(" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", lst);
                                }

                            }
                            // Class rights always use the one- and two-character prefix test; no
                            // setting switches them to whole-code matching.
                            if (DataRightType.CLASS == dr.dataRightType && dr.typeList.Count > 0)
                            {
                                string lst = ListToString(dr.typeList);
                                // Example: class code '0203' passes when the list contains '0' or
                                // '02'. A longer entry such as '020' never matches, because only
                                // the first one and the first two characters are compared.
                                sql += string.Format(" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", lst);
                            }
                        }
                    }
                }
                else
                {
                    // Appending 1=0 after where 1=1 keeps the SQL valid but guarantees an empty
                    // result.
                    sql += string.Format(" and 1=0");
                }
            }

            // Holds the comma-joined parameter names, which are reused five times in the item
            // filter.
            string lstStr;
            // A null or empty lstItemNo means no item restriction; the barcode test further down
            // still applies.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                List<string> itemParamNames = new List<string>();
                for (int n = 0; n < lstItemNo.Count; n++)
                {
                    // Each entry gets its own numbered parameter, so the values never enter the
                    // SQL text; two entries give @item0 and @item1.
                    string paramName = "@item" + n;
                    itemParamNames.Add(paramName);
                    // A null entry is sent as '', so it can only match columns that hold an empty
                    // string.
                    parameters.Add(new SqlParameter(paramName, lstItemNo[n] ?? string.Empty));
                }
                // With two entries, lstStr becomes "@item0,@item1".
                lstStr = string.Join(",", itemParamNames);
                // A row passes when any one of item_no, item_subno, item_supcust, item_rem or
                // item_barcode equals one of the values. The list can therefore mix different
                // kinds of keys in one call.
                sql += string.Format(" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", lstStr);
            }
            // The barcode equality is added on every call, after all other filters, so a row must
            // satisfy it together with any item-list and data-right clauses.
            sql += " and [Project3].item_barcode = @itemBarcode";
            // A null itemBarcode is sent as '', so it only matches rows whose barcode is an empty
            // string.
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // Runs the assembled text with every collected parameter. The column names read below
            // must match the aliases of the outer SELECT, or the row indexer throws.
            var dt = this.Repository.Database.SqlQueryForDatatable(sql, System.Data.CommandType.Text, parameters.ToArray());
            // Stays empty when no row comes back, which includes the 1=0 case for operators
            // without rights.
            List<InnerItemInfo> iil = new List<InnerItemInfo>();
            // One InnerItemInfo is created per result row, in the order SQL Server returns them.
            // The query has no ORDER BY, so that order is not guaranteed.
            foreach (DataRow row in dt.Rows)
            {
                InnerItemInfo iii = new InnerItemInfo();
                // Columns are read by their outer-level aliases, and each is converted with
                // TryStr, TryDec or TryInt according to the type of the target field.
                iii.item_no = row["item_no"].TryStr();
                iii.item_name = row["item_name"].TryStr();
                iii.item_subno = row["item_subno"].TryStr();
                iii.item_size = row["item_size"].TryStr();
                // price is the item master column passed unchanged through all three projections,
                // not a branch-specific value.
                iii.price = row["price"].TryDec();
                iii.item_sup_flag = row["item_sup_flag"].TryStr();
                // Because of the final filter, this matches itemBarcode under the database's
                // comparison rules.
                iii.item_barcode = row["item_barcode"].TryStr();
                iii.item_rem = row["item_rem"].TryStr();
                iii.item_supcust = row["item_supcust"].TryStr();
                iii.item_clsno = row["item_clsno"].TryStr();
                iii.item_brand = row["item_brand"].TryStr();
                iii.unit_no = row["unit_no"].TryStr();
                iii.valid_days = row["valid_days"].TryDec();
                iii.pro_code1 = row["pro_code1"].TryStr();
                iii.pro_code2 = row["pro_code2"].TryStr();
                iii.pro_code3 = row["pro_code3"].TryStr();
                iii.pro_code4 = row["pro_code4"].TryStr();
                iii.pro_code5 = row["pro_code5"].TryStr();
                iii.pro_code6 = row["pro_code6"].TryStr();
                iii.main_supcust = row["main_supcust"].TryStr();
                iii.purchase_spec = row["purchase_spec"].TryDec();
                iii.shipment_spec = row["shipment_spec"].TryDec();
                iii.purchase_tax = row["purchase_tax"].TryDec();
                iii.sale_tax = row["sale_tax"].TryDec();
                iii.combine_sta = row["combine_sta"].TryStr();
                iii.item_stock = row["item_stock"].TryStr();
                iii.status = row["status"].TryStr();
                iii.try_flag = row["try_flag"].TryStr();
                iii.stock_type = row["stock_type"].TryStr();
                iii.product_area = row["product_area"].TryStr();
                // package_ratio is the only column converted with TryInt.
                iii.package_ratio = row["package_ratio"].TryInt();
                // not_sale_days is converted by hand: null or DBNull becomes "0", and anything
                // else goes through ToString and Convert.ToInt16. That call throws FormatException
                // for text that is not an integer and OverflowException outside -32768..32767.
                iii.not_sale_days = Convert.ToInt16(row["not_sale_days"] == null || row["not_sale_days"] == DBNull.Value ? "0" : row["not_sale_days"].ToString());
                iii.item_picture = row["item_picture"].TryStr();

                // These are the item's fabric and lining codes; their names are read separately
                // from the left-joined code tables.
                iii.fabric_no = row["fabric_no"].TryStr();
                iii.lining_no = row["lining_no"].TryStr();


                // color_id and size_id come from the barcode row rather than the item row, so
                // different barcodes of one item can carry different colours and sizes.
                iii.color_id = row["color_id"].TryStr();
                // The colour and size names come from left joins, so they are NULL in the row when
                // no matching code exists, and TryStr decides what that becomes.
                iii.color_name = row["color_name"].TryStr();
                iii.size_id = row["size_id"].TryStr();
                iii.size_name = row["size_name"].TryStr();
                
                // The lining and fabric names are NULL in the row when the item's code has no
                // entry in its code table.
                iii.lining_name = row["lining_name"].TryStr();
                iii.fabric_name = row["fabric_name"].TryStr();
                // The brand and class names are looked up by the item row's item_brand and
                // item_clsno.
                iii.item_brandname = row["item_brandname"].TryStr();
                iii.item_clsname = row["item_clsname"].TryStr();
                // Every row is added as it comes, so repeated rows produced by the stock or branch
                // joins stay in the list.
                iil.Add(iii);
            }
            // The returned list is never null; callers only need to check whether it is empty.
            return iil;
        }
    }
}
