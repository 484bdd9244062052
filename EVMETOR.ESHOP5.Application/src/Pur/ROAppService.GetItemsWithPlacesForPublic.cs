/*
 * Looks up the item that carries one exact barcode and returns it with its data for one stock
 * location: the item master fields plus colour, size, fabric, lining, class and brand names, and a
 * default storage place. The method appends filters to a fixed SQL string and binds every value as
 * a SqlParameter. The filters come from the operator's data rights (only when price data
 * authorization is on), an optional list of item codes, and the barcode itself. ToInParameters
 * creates numbered parameter names for IN lists. Each result row is then copied field by field
 * into an InnerItemInfo.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using EVMETOR.ESHOP5.PublicComponent;

#endregion

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO,ROOrderDTO,ROItemDTO,BaseBarcodeQtyDTO,t_pm_sheet_master,t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns one InnerItemInfo per row the query yields, or an empty list when nothing
        /// matches. stockNo drives every location-dependent join. Branch price rows are matched on
        /// its first four characters and stock rows on the whole value, so for "00010001" prices
        /// come from branch "0001" and stock from "00010001". curOperId is used only to load data
        /// rights. lstItemNo may be null or empty, and then it adds no filter.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // The LEFT JOINs keep an item even when it has no price override, stock row, place or
            // lookup name. Those columns then come back NULL, or as the CASE defaults. Apply1
            // picks, per item with a stock target at this location, the single place whose status
            // sorts lowest. Apply2 takes, for combination items with combine_sta '4' stocked here,
            // the first component item by item_no and its stock quantity. When no branch price row
            // exists, branch type '8' zeroes the fallback prices. The trailing "where 1=1" lets
            // every later filter be appended as " and ...".
            string sql = @"SELECT 
    1 AS [C1], 
    [Extent1].[item_no] AS [item_no], 
    [Extent1].[item_name] AS [item_name], 
    [Extent1].[item_subno] AS [item_subno], 
    [Extent1].[item_size] AS [item_size], 
    [Extent1].[price] AS [price], 
    [Extent1].[item_sup_flag] AS [item_sup_flag], 
    [Extent2].[item_barcode] AS [item_barcode], 
    [Extent1].[item_rem] AS [item_rem], 
    [Extent1].[item_supcust] AS [item_supcust], 
    [Extent1].[item_clsno] AS [item_clsno], 
    [Extent1].[item_brand] AS [item_brand], 
    [Extent1].[unit_no] AS [unit_no], 
    [Extent1].[valid_days] AS [valid_days], 
    [Extent1].[pro_code1] AS [pro_code1], 
    [Extent1].[pro_code2] AS [pro_code2], 
    [Extent1].[pro_code3] AS [pro_code3], 
    [Extent1].[pro_code4] AS [pro_code4], 
    [Extent1].[pro_code5] AS [pro_code5], 
    [Extent1].[pro_code6] AS [pro_code6], 
    [Extent1].[main_supcust] AS [main_supcust], 
    [Extent1].[purchase_spec] AS [purchase_spec], 
    [Extent1].[shipment_spec] AS [shipment_spec], 
    [Extent1].[purchase_tax] AS [purchase_tax], 
    [Extent1].[sale_tax] AS [sale_tax], 
    [Extent1].[combine_sta] AS [combine_sta], 
    [Extent1].[item_stock] AS [item_stock], 
    [Extent1].[status] AS [status], 
    [Extent1].[try_flag] AS [try_flag], 
    [Extent1].[stock_type] AS [stock_type], 
    [Extent1].[product_area] AS [product_area], 
    [Extent1].[package_ratio] AS [package_ratio], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN N'' ELSE [Extent3].[branch_no] END AS [C2], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN N'' WHEN ([Extent3].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent3].[sale_flag] END AS [C3], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN CASE WHEN ((N'8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END WHEN ([Extent3].[price] IS NULL) THEN CASE WHEN ((N'8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END ELSE [Extent3].[price] END AS [C4], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN CASE WHEN ((N'8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[base_price] END WHEN ([Extent3].[base_price] IS NULL) THEN [Extent1].[base_price] ELSE [Extent3].[base_price] END AS [C5], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN CASE WHEN ((N'8' = [Project1].[trade_type]) AND ([Project1].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[sale_price] END WHEN ([Extent3].[sale_price] IS NULL) THEN [Extent1].[sale_price] ELSE [Extent3].[sale_price] END AS [C6], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price] IS NULL) THEN [Extent1].[vip_price] ELSE [Extent3].[vip_price] END AS [C7], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[scheme_price] IS NULL) THEN [Extent1].[scheme_price] ELSE [Extent3].[scheme_price] END AS [C8], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price2] IS NULL) THEN [Extent1].[vip_price2] ELSE [Extent3].[vip_price2] END AS [C9], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price3] IS NULL) THEN [Extent1].[vip_price3] ELSE [Extent3].[vip_price3] END AS [C10], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price4] IS NULL) THEN [Extent1].[vip_price4] ELSE [Extent3].[vip_price4] END AS [C11], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[vip_price5] IS NULL) THEN [Extent1].[vip_price5] ELSE [Extent3].[vip_price5] END AS [C12], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price1] IS NULL) THEN [Extent1].[base_price1] ELSE [Extent3].[base_price1] END AS [C13], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price2] IS NULL) THEN [Extent1].[base_price2] ELSE [Extent3].[base_price2] END AS [C14], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price3] IS NULL) THEN [Extent1].[base_price3] ELSE [Extent3].[base_price3] END AS [C15], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price4] IS NULL) THEN [Extent1].[base_price4] ELSE [Extent3].[base_price4] END AS [C16], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price5] IS NULL) THEN [Extent1].[base_price5] ELSE [Extent3].[base_price5] END AS [C17], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price6] IS NULL) THEN [Extent1].[base_price6] ELSE [Extent3].[base_price6] END AS [C18], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price7] IS NULL) THEN [Extent1].[base_price7] ELSE [Extent3].[base_price7] END AS [C19], 
    CASE WHEN (([Extent3].[branch_no] IS NULL) AND ([Extent3].[item_no] IS NULL)) THEN cast(0 as decimal(18)) WHEN ([Extent3].[base_price8] IS NULL) THEN [Extent1].[base_price8] ELSE [Extent3].[base_price8] END AS [C20], 
    CASE WHEN ([Apply2].[C1] IS NULL) THEN CASE WHEN (([Extent4].[item_no] IS NULL) AND ([Extent4].[branch_no] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Extent4].[stock_qty] END ELSE [Apply2].[C1] END AS [C21], 
    CASE WHEN (([Extent4].[item_no] IS NULL) AND ([Extent4].[branch_no] IS NULL)) THEN cast(0 as decimal(18)) ELSE [Extent4].[avg_cost] END AS [C22], 
    [Extent1].[not_sale_days] AS [not_sale_days], 
    [Apply1].[place_no] AS [place_no], 
    [Apply1].[place_name] AS [place_name], 
    [Extent1].[item_picture] AS [item_picture], 
    [Extent1].[fabric_no] AS [fabric_no], 
    [Extent1].[lining_no] AS [lining_no],
    [Extent2].color_id,
	color.color_name,
	[Extent2].size_id,
	size.size_name,
    lining.lining_name,
    fabric.fabric_name,cls.item_clsname,bdd.item_brandname
    FROM       [dbo].[t_bd_item_info] AS [Extent1]
    INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
    LEFT JOIN t_bd_color_code color ON [Extent2].color_id=color.color_id
	LEFT JOIN t_bd_size_code size ON [Extent2].size_id = size.size_id
	LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
 LEFT JOIN dbo.t_bd_item_cls cls ON cls.item_clsno=[Extent1].item_clsno
  LEFT JOIN dbo.t_bd_item_brand bdd ON bdd.item_brand=[Extent1].item_brand
    LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4))) AND (SUBSTRING(@stockNo, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] = @stockNo) AND (@stockNo IS NOT NULL) AND ([Extent1].[item_no] = [Extent4].[item_no])
    LEFT OUTER JOIN  (SELECT 
        [Extent5].[trade_type] AS [trade_type]
        FROM [dbo].[t_bd_branch_info] AS [Extent5]
        WHERE @stockNo = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
    LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no1], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]
        FROM   (SELECT 
            @stockNo AS [p__linq__3], 
            [Distinct1].[item_no] AS [item_no]
            FROM ( SELECT DISTINCT 
                [Extent6].[item_no] AS [item_no]
                FROM  [dbo].[t_im_stock_target] AS [Extent6]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]
                WHERE (([Extent6].[branch_no] = @stockNo) AND ( NOT ([Extent6].[branch_no] IS NULL OR @stockNo IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@stockNo IS NULL))
            )  AS [Distinct1] ) AS [Project3]
        CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]
            FROM ( SELECT 
                [Extent8].[item_no] AS [item_no], 
                [Extent9].[place_no] AS [place_no], 
                [Extent9].[place_name] AS [place_name], 
                [Extent9].[status] AS [status]
                FROM  [dbo].[t_im_stock_target] AS [Extent8]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]
                WHERE ((([Extent8].[branch_no] = @stockNo) AND ( NOT ([Extent8].[branch_no] IS NULL OR @stockNo IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@stockNo IS NULL))) AND (([Project3].[item_no] = [Extent8].[item_no]) OR (([Project3].[item_no] IS NULL) AND ([Extent8].[item_no] IS NULL)))
            )  AS [Project4]
            ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS [Apply1] ON [Extent1].[item_no] = [Apply1].[item_no1]
    LEFT OUTER JOIN  (SELECT [Limit2].[item_no] AS [item_no], [Limit2].[C1] AS [C1]
        FROM   (SELECT 
            @stockNo AS [p__linq__4], 
            [Distinct2].[comb_item_no] AS [comb_item_no]
            FROM ( SELECT DISTINCT 
                [Extent10].[comb_item_no] AS [comb_item_no]
                FROM   [dbo].[t_bd_item_combsplit] AS [Extent10]
                INNER JOIN [dbo].[t_bd_item_info] AS [Extent11] ON [Extent10].[comb_item_no] = [Extent11].[item_no]
                INNER JOIN [dbo].[t_im_branch_stock] AS [Extent12] ON [Extent11].[item_no] = [Extent12].[item_no]
                WHERE (N'4' = [Extent11].[combine_sta]) AND ([Extent11].[combine_sta] IS NOT NULL) AND ([Extent12].[branch_no] = @stockNo) AND (@stockNo IS NOT NULL)
            )  AS [Distinct2] ) AS [Project6]
        CROSS APPLY  (SELECT TOP (1) [Project7].[item_no] AS [item_no], [Project7].[C1] AS [C1]
            FROM ( SELECT 
                [Filter5].[item_no2] AS [item_no], 
                CASE WHEN ([Extent15].[stock_qty] IS NULL) THEN cast(0 as decimal(18)) ELSE [Extent15].[stock_qty] END AS [C1]
                FROM   (SELECT [Extent13].[item_no] AS [item_no2], [Extent13].[comb_item_no] AS [comb_item_no], [Extent14].[item_no] AS [item_no3]
                    FROM  [dbo].[t_bd_item_combsplit] AS [Extent13]
                    INNER JOIN [dbo].[t_bd_item_info] AS [Extent14] ON [Extent13].[comb_item_no] = [Extent14].[item_no]
                    WHERE (N'4' = [Extent14].[combine_sta]) AND ([Extent14].[combine_sta] IS NOT NULL) ) AS [Filter5]
                INNER JOIN [dbo].[t_im_branch_stock] AS [Extent15] ON [Filter5].[item_no3] = [Extent15].[item_no]
                WHERE ([Extent15].[branch_no] = @stockNo) AND (@stockNo IS NOT NULL) AND ([Project6].[comb_item_no] = [Filter5].[comb_item_no])
            )  AS [Project7]
            ORDER BY [Project7].[item_no] ASC ) AS [Limit2] ) AS [Apply2] ON [Extent1].[item_no] = [Apply2].[item_no] where 1=1 ";
            // One parameter list is shared by all appended clauses. ToInParameters names new
            // parameters from this list's current Count, so @stockNo must be added first, and
            // later names stay unique only while parameters are appended, never removed. A null
            // stockNo is bound as an empty string, so the SQL's "@stockNo IS NULL" branches cannot
            // match.
            var parameters = new List<SqlParameter>();
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));
            // Data-right filtering applies only when the system setting for price data
            // authorization is on. Otherwise every matching item is visible to every operator.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                var rights = GrantSrv.GetDataRights(curOperId);
                // An operator with no data rights at all gets the "1=0" clause in the else branch,
                // so the query returns no rows rather than everything.
                if (rights.Count > 0)
                {
                    // Any supplier-type right switches off brand and category filtering entirely,
                    // even if brand or category rights are also present.
                    if (!rights.Any(e => e.dataRightType == DataRightType.DataRightSupplier))
                    {
                        // Each brand or category right appends its own clause joined with AND. Two
                        // brand rights therefore narrow the result to items that satisfy both
                        // lists, not either.
                        foreach (var r in rights)
                        {
                            if (r.dataRightType == DataRightType.DataRightBrand)
                            {
                                // A right with an empty typeList adds no clause, so it does not
                                // restrict anything.
                                if (r.typeList.Count > 0)
                                {
                                    // A setting value of "1" means exact brand codes; any other
                                    // value, including the default "0", means prefix matching.
                                    // Example with typeList ["1","23"] and only @stockNo already
                                    // bound: the parameters become @right1 and @right2. Brand
                                    // "105" then matches through its first character "1", and
                                    // "234" through its first two characters "23".
                                    var clsLevel = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                    var clsString = ToInParameters(r.typeList, "right", parameters);
                                    if ("1".Equals(clsLevel))
                                    {
                                        sql += string.Format(" and [Extent1].item_brand in ({0})", clsString);
                                    }
                                    else
                                    {
                                        sql += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", clsString);
                                    }
                                }
                            }
                            if (r.dataRightType == DataRightType.DataRightCategory)
                            {
                                if (r.typeList.Count > 0)
                                {
                                    var clsString = ToInParameters(r.typeList, "right", parameters);
                                    // Category rights always use the prefix form. Category "2301"
                                    // passes when "2" or "23" is in the right's list. Longer codes
                                    // in the list never match, because only the first one or two
                                    // characters are compared.
                                    sql += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", clsString);
                                }
                            }
                        }
                    }
                }
                else
                {
                    sql += string.Format(" and 1=0");
                }
            }

            // Each listed value is tried against item number, sub number, supplier item code,
            // item_rem and barcode. A row passes if any one of these equals any value. The same
            // parameter names are repeated across the five IN lists, so each value is bound once.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                string itemno = ToInParameters(lstItemNo, "item", parameters);
                sql += string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", itemno);
            }
            // The barcode filter is always applied, so results are limited to the barcode rows
            // equal to itemBarcode. A null itemBarcode is bound as an empty string, and it is
            // added after all IN-list parameters.
            sql += " and [Extent2].item_barcode = @itemBarcode";
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // Repository must be an Entity Framework DbContext, or the cast throws
            // InvalidCastException. The whole statement runs as plain text with the collected
            // parameters, and the rows are loaded into a DataTable.
            var dataTable = ((DbContext)Repository).Database.SqlQueryForDatatable(sql, CommandType.Text, parameters.ToArray());
            List<InnerItemInfo> itemWithPlaces = new List<InnerItemInfo>();
            InnerItemInfo itemWithPlace;
            // The loop reads columns by their SQL aliases. Renaming an alias in the query string
            // without changing the matching indexer here makes DataRow throw ArgumentException at
            // run time.
            foreach (DataRow dr in dataTable.Rows)
            {
                // A new instance is created for every row before it is added, so the entries in
                // the list never share state even though the variable is reused.
                itemWithPlace = new InnerItemInfo();
                itemWithPlace.item_no = SIConverter.TryStr(dr["item_no"]);
                itemWithPlace.item_name = SIConverter.TryStr(dr["item_name"]);
                itemWithPlace.item_subno = SIConverter.TryStr(dr["item_subno"]);
                itemWithPlace.item_size = SIConverter.TryStr(dr["item_size"]);
                itemWithPlace.price = SIConverter.TryDec(dr["price"]);
                itemWithPlace.item_sup_flag = SIConverter.TryStr(dr["item_sup_flag"]);
                itemWithPlace.item_barcode = SIConverter.TryStr(dr["item_barcode"]);
                itemWithPlace.item_rem = SIConverter.TryStr(dr["item_rem"]);
                itemWithPlace.item_supcust = SIConverter.TryStr(dr["item_supcust"]);
                itemWithPlace.item_clsno = SIConverter.TryStr(dr["item_clsno"]);
                itemWithPlace.item_brand = SIConverter.TryStr(dr["item_brand"]);
                itemWithPlace.unit_no = SIConverter.TryStr(dr["unit_no"]);
                itemWithPlace.valid_days = SIConverter.TryDec(dr["valid_days"]);
                itemWithPlace.pro_code1 = SIConverter.TryStr(dr["pro_code1"]);
                itemWithPlace.pro_code2 = SIConverter.TryStr(dr["pro_code2"]);
                itemWithPlace.pro_code3 = SIConverter.TryStr(dr["pro_code3"]);
                itemWithPlace.pro_code4 = SIConverter.TryStr(dr["pro_code4"]);
                itemWithPlace.pro_code5 = SIConverter.TryStr(dr["pro_code5"]);
                itemWithPlace.pro_code6 = SIConverter.TryStr(dr["pro_code6"]);
                itemWithPlace.main_supcust = SIConverter.TryStr(dr["main_supcust"]);
                itemWithPlace.purchase_spec = SIConverter.TryDec(dr["purchase_spec"]);
                itemWithPlace.shipment_spec = SIConverter.TryDec(dr["shipment_spec"]);
                itemWithPlace.purchase_tax = SIConverter.TryDec(dr["purchase_tax"]);
                itemWithPlace.sale_tax = SIConverter.TryDec(dr["sale_tax"]);
                itemWithPlace.combine_sta = SIConverter.TryStr(dr["combine_sta"]);
                itemWithPlace.item_stock = SIConverter.TryStr(dr["item_stock"]);
                itemWithPlace.status = SIConverter.TryStr(dr["status"]);
                itemWithPlace.try_flag = SIConverter.TryStr(dr["try_flag"]);
                itemWithPlace.stock_type = SIConverter.TryStr(dr["stock_type"]);
                itemWithPlace.product_area = SIConverter.TryStr(dr["product_area"]);
                itemWithPlace.package_ratio = SIConverter.TryInt(dr["package_ratio"]);
                // A NULL column arrives as DBNull, whose ToString() is "", so it becomes "0" and
                // then 0. A non-numeric text value throws FormatException. A value outside Int16,
                // such as 40000, throws OverflowException.
                itemWithPlace.not_sale_days = (Int16)Convert.ToInt16((dr["not_sale_days"] == null || dr["not_sale_days"].ToString() == "") ? "0" : dr["not_sale_days"].ToString());
                // place_no and place_name come from Apply1. They are NULL in the row when the item
                // has no stock target at this location.
                itemWithPlace.place_no = SIConverter.TryStr(dr["place_no"]);
                itemWithPlace.place_name = SIConverter.TryStr(dr["place_name"]);
                itemWithPlace.item_picture = SIConverter.TryStr(dr["item_picture"]);
                itemWithPlace.fabric_no = SIConverter.TryStr(dr["fabric_no"]);
                itemWithPlace.lining_no = SIConverter.TryStr(dr["lining_no"]);
                // color_id and size_id come from the barcode row. Their names come from lookup
                // tables and are NULL in the row when no matching colour or size code exists.
                itemWithPlace.color_id = SIConverter.TryStr(dr["color_id"]);
                itemWithPlace.color_name = SIConverter.TryStr(dr["color_name"]);
                itemWithPlace.size_id = SIConverter.TryStr(dr["size_id"]);
                itemWithPlace.size_name = SIConverter.TryStr(dr["size_name"]);
                // Fabric and lining names are looked up by the item's fabric_no and lining_no.
                // Class and brand names are looked up by item_clsno and item_brand, all through
                // LEFT JOINs.
                itemWithPlace.lining_name = SIConverter.TryStr(dr["lining_name"]);
                itemWithPlace.fabric_name = SIConverter.TryStr(dr["fabric_name"]);
                itemWithPlace.item_brandname = SIConverter.TryStr(dr["item_brandname"]);
                itemWithPlace.item_clsname = SIConverter.TryStr(dr["item_clsname"]);
                itemWithPlaces.Add(itemWithPlace);
            }
            // The list keeps the row order that SQL Server returned. The query has no ORDER BY at
            // its outer level, so that order is not fixed.
            return itemWithPlaces;
        }

        private static string ToInParameters(IEnumerable<string> values, string prefix, List<SqlParameter> parameters)
        {
            var names = new List<string>();
            foreach (var value in values)
            {
                var name = "@" + prefix + parameters.Count;
                // A null value is bound as an empty string, so it matches only empty codes and
                // never SQL NULL.
                parameters.Add(new SqlParameter(name, value ?? string.Empty));
                names.Add(name);
            }
            return string.Join(",", names);
        }
    }
}
