/*
 * Looks up item master data for one exact barcode and returns one InnerItemInfo per result row. It
 * builds a single SQL text and a shared SqlParameter list together. A fixed nested query joins
 * items to their barcodes, the branch price override, branch stock, colour, size, fabric, lining,
 * class and brand lookups, and the branch's trade type. Filter clauses are then appended as " and
 * ..." after the query's closing "where 1=1": operator data rights (brand and category), an
 * optional item-code list, and always the barcode. AddInParameters names the IN-list placeholders
 * from the list's current count, so the text and the parameters must grow in step before the
 * single query runs. The DataTable rows are then mapped field by field through SIConverter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// stockNo is used in three ways by the query: as a LIKE pattern against branch stock,
        /// through its first four characters as the branch-price branch code, and as an exact match
        /// for the branch's trade type. curOperId is only read when price data authorization is
        /// switched on. A null or empty lstItemNo adds no item filter. itemBarcode is always
        /// matched exactly, so the result only holds rows carrying that barcode.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // The list is shared with AddInParameters, which builds each new placeholder name from
            // parameters.Count, so every Add here shifts the numbers of later names.
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null stockNo is sent as an empty string so the parameter always carries a value.
            // The same @stockNo feeds the stock LIKE (with ~ as the escape character, so % and _
            // in the value act as wildcards unless prefixed with ~), the SUBSTRING for the branch
            // price join, and the equality against t_bd_branch_info.
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));
            // The innermost select inner-joins items to barcodes, so items with no barcode row
            // never appear. It left-joins the branch price row, stock rows and name lookups, and
            // attaches the branch trade_type through ON 1 = 1, which gives every row the same
            // value, or NULL if the branch is not found. Project2 adds C1, the summed stock_qty.
            // The outer select prefers branch values over item values. For example, with item
            // price 10 and branch price 12, C4 is 12. With no branch price row and trade_type '8',
            // C4 is 0. With no branch row and another trade type, C4 is 10.
            string sqlSting = @"SELECT 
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

            // Brand and category restrictions apply only when the system setting enables price
            // data authorization. Every clause added below starts with " and", which works because
            // the query text ends in "where 1=1".
            if (sysSetSrv.UsePriceDataAuthorization())
            {

                #region 数据权限

                // These are the operator's data-right entries. Each entry has a type and a
                // typeList of brand or category codes.
                var dataRights = GrantSrv.GetDataRights(curOperId);
                if (dataRights.Count > 0)
                {
                    // A single NO_TYPE_LIMIT entry lifts every brand and category restriction,
                    // even when other limited entries sit beside it.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.NO_TYPE_LIMIT))
                    {
                        // Each qualifying entry appends its own AND clause, so two brand entries
                        // both have to match. Entries with an empty typeList add nothing.
                        foreach (var item in dataRights)
                        {
                            if (item.dataRightType == DataRightType.BRAND && item.typeList.Count > 0)
                            {
                                // The system value brand_one_level_6bit defaults to "0". Only the
                                // exact value "1" switches to whole-code matching. Any other value
                                // gives prefix matching.
                                string brandLevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The placeholders are numbered from the current parameter count.
                                // For example, with only @stockNo already added, two brand codes
                                // become @brand1,@brand2.
                                string lstBrand = AddInParameters(item.typeList, "brand", parameters);
                                if ("1".Equals(brandLevel))
                                {
                                    sqlSting += string.Format(" and [Project3].item_brand in ({0})", lstBrand);
                                }
                                else
                                {
                                    // This matches the first one or the first two characters of
                                    // item_brand against the list. A right holding "A" admits
                                    // every brand starting with A. A right holding "A1" admits
                                    // brands starting with A1. The same placeholders appear twice
                                    // in the text, but each value is bound only once.
                                    sqlSting += string.Format(" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", lstBrand);
                                }
                            }
                            // Category rights are always prefix-matched on the first one or two
                            // characters of item_clsno. No system setting changes this.
                            if (item.dataRightType == DataRightType.CATEGORY && item.typeList.Count > 0)
                            {
                                string lstCategory = AddInParameters(item.typeList, "category", parameters);
                                sqlSting += string.Format(" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", lstCategory);
                            }
                        }
                    }
                }
                else
                {
                    // An operator with no data-right entries at all gets an always-false
                    // condition, so the query returns no rows rather than every item.
                    sqlSting += string.Format(" and 1=0");
                }

                #endregion
            }

            // Each item code is compared against item_no, item_subno, item_supcust, item_rem and
            // item_barcode. A match in any one of these columns keeps the row.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // These placeholders are numbered after any brand and category parameters. For
                // example, with @stockNo plus two brand values already added, they start at
                // @itemNo3.
                string lstIn = AddInParameters(lstItemNo, "itemNo", parameters);
                sqlSting += string.Format(" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", lstIn);
            }
            // The barcode condition is always added last and is combined with AND, so the
            // item-code list can only narrow the rows that have this barcode. Adding the parameter
            // after the text is fine because SQL Server binds parameters by name.
            sqlSting += " and [Project3].item_barcode = @itemBarcode";
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // Every placeholder in the text must have a matching entry in this array. The whole
            // filtered query runs in one round trip.
            DataTable table = Repository.Database.SqlQueryForDatatable(sqlSting, CommandType.Text, parameters.ToArray());

            List<InnerItemInfo> aa = new List<InnerItemInfo>();
            InnerItemInfo vDllPublicInitData;
            // One object is built per result row, in table order, with no grouping or removal of
            // duplicates.
            foreach (DataRow item in table.Rows)
            {
                vDllPublicInitData = new InnerItemInfo();
                vDllPublicInitData.item_no = SIConverter.TryStr(item["item_no"]);//货号
                vDllPublicInitData.item_name = SIConverter.TryStr(item["item_name"]);//货名
                vDllPublicInitData.item_subno = SIConverter.TryStr(item["item_subno"]);//自编码
                vDllPublicInitData.item_size = SIConverter.TryStr(item["item_size"]);//货品规格
                vDllPublicInitData.price = SIConverter.TryDec(item["price"]);//参考价
                vDllPublicInitData.item_sup_flag = SIConverter.TryStr(item["item_sup_flag"]);//立即供货标志
                vDllPublicInitData.item_barcode = SIConverter.TryStr(item["item_barcode"]);//商品条码
                vDllPublicInitData.item_rem = SIConverter.TryStr(item["item_rem"]);//备注
                vDllPublicInitData.item_supcust = SIConverter.TryStr(item["item_supcust"]);//厂商
                vDllPublicInitData.item_clsno = SIConverter.TryStr(item["item_clsno"]);//分类
                vDllPublicInitData.item_brand = SIConverter.TryStr(item["item_brand"]);//品牌
                vDllPublicInitData.unit_no = SIConverter.TryStr(item["unit_no"]);//单位
                vDllPublicInitData.valid_days = SIConverter.TryDec(item["valid_days"]);//保质期
                vDllPublicInitData.pro_code1 = SIConverter.TryStr(item["pro_code1"]);//自编属性
                vDllPublicInitData.pro_code2 = SIConverter.TryStr(item["pro_code2"]);//自编属性
                vDllPublicInitData.pro_code3 = SIConverter.TryStr(item["pro_code3"]);//自编属性
                vDllPublicInitData.pro_code4 = SIConverter.TryStr(item["pro_code4"]);//自编属性
                vDllPublicInitData.pro_code5 = SIConverter.TryStr(item["pro_code5"]);//自编属性
                vDllPublicInitData.pro_code6 = SIConverter.TryStr(item["pro_code6"]);//自编属性
                vDllPublicInitData.main_supcust = SIConverter.TryStr(item["main_supcust"]);//主供应商
                vDllPublicInitData.purchase_spec = SIConverter.TryDec(item["purchase_spec"]);//采购规格
                vDllPublicInitData.shipment_spec = SIConverter.TryDec(item["shipment_spec"]);//配送规格
                vDllPublicInitData.purchase_tax = SIConverter.TryDec(item["purchase_tax"]);//进项税率
                vDllPublicInitData.sale_tax = SIConverter.TryDec(item["sale_tax"]);//销项税率
                vDllPublicInitData.combine_sta = SIConverter.TryStr(item["combine_sta"]);//组合属性
                vDllPublicInitData.item_stock = SIConverter.TryStr(item["item_stock"]);//安全库存
                vDllPublicInitData.status = SIConverter.TryStr(item["status"]);//状态标志
                vDllPublicInitData.try_flag = SIConverter.TryStr(item["try_flag"]);//试销标志
                vDllPublicInitData.stock_type = SIConverter.TryStr(item["stock_type"]);//存货类型
                vDllPublicInitData.product_area = SIConverter.TryStr(item["product_area"]);//产地

                // package_ratio is read as an integer through TryInt, unlike the decimal spec and
                // tax fields above.
                vDllPublicInitData.package_ratio = SIConverter.TryInt(item["package_ratio"]);
                // A null or DBNull value becomes "0". Any other value goes through its string form
                // to Convert.ToInt16, so "120" gives 120. Convert.ToInt16 throws FormatException
                // on non-numeric text and OverflowException outside -32768 to 32767.
                vDllPublicInitData.not_sale_days = Convert.ToInt16(item["not_sale_days"] == null || Convert.IsDBNull(item["not_sale_days"]) ? "0" : item["not_sale_days"].ToString());
                vDllPublicInitData.item_picture = SIConverter.TryStr(item["item_picture"]);
                vDllPublicInitData.fabric_no = SIConverter.TryStr(item["fabric_no"]);
                vDllPublicInitData.lining_no = SIConverter.TryStr(item["lining_no"]);
                // color_id and size_id come from the barcode row. Their names come from
                // left-joined lookup tables, so a code with no lookup row arrives with a DBNull
                // name.
                vDllPublicInitData.color_id = SIConverter.TryStr(item["color_id"]);
                vDllPublicInitData.color_name = SIConverter.TryStr(item["color_name"]);
                vDllPublicInitData.size_id = SIConverter.TryStr(item["size_id"]);
                vDllPublicInitData.size_name = SIConverter.TryStr(item["size_name"]);
                vDllPublicInitData.lining_name = SIConverter.TryStr(item["lining_name"]);
                vDllPublicInitData.fabric_name = SIConverter.TryStr(item["fabric_name"]);
                // The brand and class names come from left joins on t_bd_item_brand and
                // t_bd_item_cls, so they are DBNull when the code has no lookup row.
                vDllPublicInitData.item_brandname = SIConverter.TryStr(item["item_brandname"]);
                vDllPublicInitData.item_clsname = SIConverter.TryStr(item["item_clsname"]);
                aa.Add(vDllPublicInitData);
            }
            // The result is an empty list when no rows match. The method never returns null.
            return aa;
        }

        private static string AddInParameters(IEnumerable<string> values, string prefix, List<SqlParameter> parameters)
        {
            List<string> names = new List<string>();
            foreach (string value in values)
            {
                // parameters.Count grows with each Add inside this loop. Names therefore stay
                // distinct within one call and across calls, whatever prefixes are used.
                string name = "@" + prefix + parameters.Count;
                parameters.Add(new SqlParameter(name, value ?? string.Empty));
                names.Add(name);
            }
            return string.Join(",", names);
        }
    }

}
