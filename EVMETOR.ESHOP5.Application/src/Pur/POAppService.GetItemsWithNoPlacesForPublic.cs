/*
 * Loads item master rows for one barcode, shaped by a branch code, and turns them into
 * InnerItemInfo objects for the purchase-order service. A single method builds a nested SQL query
 * as text and appends filters in a fixed order: operator data rights, optional item keys, the
 * barcode, then the sale flag. It then runs the query through the repository's DbContext. The
 * branch code drives three joins: branch prices by its first four characters, stock rows by a LIKE
 * match, and the branch's trade type by exact match. The branch code, item keys and barcode travel
 * as SqlParameters, while data-right code lists are spliced into the text. Each result row is
 * copied field by field into a new object.
 */
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, 
        t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns one InnerItemInfo per result row for the given barcode. stockNo selects branch
        /// prices, stock and trade type, curOperId selects data rights, and a non-empty lstItemNo
        /// narrows the items further. A null stockNo, item key or barcode is sent as an empty
        /// string, so a null barcode matches only rows whose barcode is empty. An empty list comes
        /// back when nothing matches, including when price data authorization is on and the
        /// operator has no rights.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {

            // The query nests three SELECTs: the innermost pairs each item with each of its
            // barcodes (an INNER JOIN, so items without barcodes never appear) and LEFT JOINs
            // branch prices, branch stock, trade type and name lookups; the middle sums stock_qty
            // into C1 over branches matching @stockNo; the outer falls back from each branch price
            // to the item price when the branch value is NULL. With no branch price row, price,
            // base_price and sale_price become 0 when trade_type is '8': item price 12.5 then
            // yields C4 0, while a branch price of 9.9 yields 9.9. The closing 1=1 lets each
            // filter begin with and.
            var strSql = @"SELECT 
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
            // @stockNo is used in four places: twice with LIKE against stock branch codes (so %
            // and _ inside it act as wildcards and ~ escapes them), once by exact match on branch
            // info, and once through its first four characters for the branch price join. For
            // example, stockNo 0001% matches stock rows of branches 0001 and 000101 and branch
            // prices of branch 0001. The trade type join, however, needs a branch_no literally
            // equal to 0001%, so trade_type stays NULL.
            var parameters = new List<SqlParameter> { new SqlParameter("@stockNo", stockNo ?? string.Empty) };
            //数据权限
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights are fetched per operator. Only their count and types are inspected here,
                // so the order of the list does not change the filter.
                List<DataRight> dataRights = GrantSrv.GetDataRights(curOperId);
                // An operator with no rights at all falls to the else branch and gets no rows
                // rather than unrestricted rows.
                if (dataRights.Count > 0)
                {
                    // A single FullAccess entry anywhere in the list outweighs every Brand and
                    // Category entry, so no filter is appended.
                    bool isFullAccess = dataRights.Any(e => e.dataRightType == DataRightType.FullAccess);
                    if (!isFullAccess)
                    {
                        // Each qualifying right appends its own and clause, so two Brand rights
                        // must both match the same item. Rights with an empty typeList, or of any
                        // other type, add nothing.
                        foreach (DataRight dr in dataRights)
                        {
                            if (dr.dataRightType == DataRightType.Brand && dr.typeList.Count > 0)
                            {
                                // The system value brand_one_level_6bit is read again for each
                                // Brand right and defaults to 0. It chooses between exact brand
                                // matching and prefix matching.
                                var brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The text ListToString builds from typeList is placed straight
                                // into the IN list, so it has to be valid SQL list syntax on its
                                // own.
                                var subBrand = ListToString(dr.typeList);
                                // Only the exact string 1 selects exact matching; any other value,
                                // including the default 0, selects prefix matching.
                                if ("1".Equals(brand_one_level_6bit))
                                {
                                    strSql += string.Format(" and [Project3].item_brand in ({0})", subBrand);
                                }
                                else
                                {
                                    // Prefix mode compares the brand code's first one or two
                                    // characters. A listed code AB keeps brand AB0102 through its
                                    // two-character prefix, and a listed A keeps any brand
                                    // starting with A. A listed code longer than two characters
                                    // matches nothing here.
                                    strSql += string.Format(" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", subBrand);
                                }
                            }
                            if (dr.dataRightType == DataRightType.Category && dr.typeList.Count > 0)
                            {
                                var subCls = ListToString(dr.typeList);
                                // Categories use prefix matching on the first one or two
                                // characters of item_clsno whatever brand_one_level_6bit holds, so
                                // a listed 1 keeps class 10203 and a listed 12 keeps 12050.
                                strSql += string.Format(" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", subCls);
                            }
                        }
                    }
                }
                else {
                    // Authorization is on but no rights exist, so 1=0 makes the query return no
                    // rows.
                    strSql += string.Format(" and 1=0");
                }
            }
            // Optional key filter; a null or empty list leaves the rows limited only by rights,
            // barcode and sale flag.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                var itemParamNames = new List<string>();
                // One named parameter per key keeps the values out of the SQL text. Three keys
                // produce @itemNo0,@itemNo1,@itemNo2, and a null key is sent as an empty string.
                for (int i = 0; i < lstItemNo.Count; i++)
                {
                    itemParamNames.Add("@itemNo" + i);
                    parameters.Add(new SqlParameter("@itemNo" + i, lstItemNo[i] ?? string.Empty));
                }
                var inputItemNo = string.Join(",", itemParamNames);
                // A key matches if it equals any of five columns, so one input such as 1001 can
                // hit an item number, sub-number, supplier, remark or barcode. The same parameter
                // list is reused in each IN clause.
                strSql += string.Format(" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", inputItemNo);
            }

            // The barcode filter is appended on every call, so only rows for this one barcode can
            // come back.
            strSql += " and [Project3].item_barcode = @itemBarcode";
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // sale_flag here is the item's own flag, not the branch override computed as C3. Rows
            // whose sale_flag is NULL are dropped too, because NULL != 2 is not true in SQL.
            strSql += string.Format(" and [Project3].sale_flag !=2  and [Project3].sale_flag !=3 ", itemBarcode);

            // Repository is cast to the Entity Framework DbContext so the raw text can be run with
            // the collected parameters. The rows are then read by the outer SELECT's column
            // aliases.
            var tbl = ((System.Data.Entity.DbContext)Repository).Database.SqlQueryForDatatable(strSql, CommandType.Text, parameters.ToArray());


            // Filled in row order and returned as is; with no matching rows it stays an empty
            // list.
            var returnData = new List<InnerItemInfo>();

            // The query has no ORDER BY, so the order of the returned objects is whatever SQL
            // Server produces.
            foreach (System.Data.DataRow dr in tbl.Rows)
            {
                var temp = new InnerItemInfo();
                // Column names used here must match the outer SELECT aliases exactly. DataRow
                // throws ArgumentException for a name the table lacks, so renaming an alias in the
                // SQL breaks this mapping.
                temp.item_no = dr["item_no"].TryStr();
                temp.item_name = dr["item_name"].TryStr();
                temp.item_subno = dr["item_subno"].TryStr();
                temp.item_size = dr["item_size"].TryStr();
                // price is the item-level column from t_bd_item_info, not the branch-adjusted C4.
                temp.price = dr["price"].TryDec();
                temp.item_sup_flag = dr["item_sup_flag"].TryStr();
                temp.item_barcode = dr["item_barcode"].TryStr();
                temp.item_rem = dr["item_rem"].TryStr();
                temp.item_supcust = dr["item_supcust"].TryStr();
                temp.item_clsno = dr["item_clsno"].TryStr();
                temp.item_brand = dr["item_brand"].TryStr();
                temp.unit_no = dr["unit_no"].TryStr();
                temp.valid_days = dr["valid_days"].TryDec();
                temp.pro_code1 = dr["pro_code1"].TryStr();
                temp.pro_code2 = dr["pro_code2"].TryStr();
                temp.pro_code3 = dr["pro_code3"].TryStr();
                temp.pro_code4 = dr["pro_code4"].TryStr();
                temp.pro_code5 = dr["pro_code5"].TryStr();
                temp.pro_code6 = dr["pro_code6"].TryStr();
                temp.main_supcust = dr["main_supcust"].TryStr();
                temp.purchase_spec = dr["purchase_spec"].TryDec();
                temp.shipment_spec = dr["shipment_spec"].TryDec();
                temp.purchase_tax = dr["purchase_tax"].TryDec();
                temp.sale_tax = dr["sale_tax"].TryDec();
                temp.combine_sta = dr["combine_sta"].TryStr();
                temp.item_stock = dr["item_stock"].TryStr();
                temp.status = dr["status"].TryStr();
                temp.try_flag = dr["try_flag"].TryStr();
                temp.stock_type = dr["stock_type"].TryStr();
                temp.product_area = dr["product_area"].TryStr();
                temp.package_ratio = dr["package_ratio"].TryInt();
                // not_sale_days maps DBNull to 0 and otherwise parses the value's text with
                // Convert.ToInt16. That call throws FormatException for non-numeric text and
                // OverflowException outside -32768 to 32767. For example, a stored 45 becomes 45
                // and a NULL becomes 0.
                temp.not_sale_days = Convert.ToInt16(dr["not_sale_days"] == null || dr["not_sale_days"] == DBNull.Value ? "0" : dr["not_sale_days"].ToString());
                temp.item_picture = dr["item_picture"].TryStr();
                temp.fabric_no = dr["fabric_no"].TryStr();
                temp.lining_no = dr["lining_no"].TryStr();

                // Color and size ids come from the barcode row, while their names come from lookup
                // tables through left joins. When a lookup row is missing, the id is still present
                // and the name column is NULL.
                temp.color_id = dr["color_id"].TryStr();
                temp.color_name = dr["color_name"].TryStr();
                temp.size_id = dr["size_id"].TryStr();
                temp.size_name = dr["size_name"].TryStr();
                temp.lining_name = dr["lining_name"].TryStr();
                temp.fabric_name = dr["fabric_name"].TryStr();
                // Brand and class names also come from left joins, so an item whose brand or class
                // code has no lookup row still appears, with a NULL name column.
                temp.item_brandname = dr["item_brandname"].TryStr();
                temp.item_clsname = dr["item_clsname"].TryStr();
                returnData.Add(temp);
            }
            return returnData;
        }
    }
}
