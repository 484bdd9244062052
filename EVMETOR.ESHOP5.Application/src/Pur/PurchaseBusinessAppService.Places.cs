/*
 * Looks up items by barcode for one stock location, together with each item's storage place in
 * that location, and returns them as InnerItemInfo objects. A fixed SQL query joins item master
 * data to its barcode rows and to the colour, size, fabric, lining, class and brand name tables,
 * and picks one place per item from the location's stock targets. When price data authorization is
 * switched on, the operator's brand and class data rights are appended as extra WHERE conditions.
 * The optional item number list, the barcode and the sale flag conditions follow. The caller's
 * location, barcode and item numbers travel as SqlParameters, while data right code lists are
 * written into the SQL text, and each result row is copied field by field into a new
 * InnerItemInfo.
 */
#region Using

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using System.Data;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;

#endregion

namespace EVMETOR.ESHOP5.Application.Pur
{
    public abstract partial class PurchaseBusinessAppService<TMasterDTO, TDetailDTO, TOrderDTO, TItemDTO, TBarcodeDTO, TMaster, TDetail>
    {
        /// <summary>
        /// Returns the items whose barcode equals itemBarcode for stock location stockNo, limited
        /// by the data rights of curOperId and, when lstItemNo is non-empty, by that list. The
        /// result has one entry per matching row. It is empty when nothing matches, or when price
        /// authorization is on and the operator has no data rights.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // string.Format replaces every {0} with the parameter name @stockNo, so the location
            // is bound once as a parameter; the text must therefore contain no other braces, or
            // Format throws. The inner join to t_bd_item_barcode yields one row per barcode, so
            // items without a barcode never appear. For each item that has a stock target in this
            // location whose place exists in t_bd_item_place, Apply1 picks the single place with
            // the lowest status (TOP 1 ORDER BY status); items with no such target keep a null
            // place. The text ends in "where 1=1" so every condition added below can start with "
            // and".
            string strSql = string.Format(@"SELECT 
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
    LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING({0}, 0 + 1, 4))) AND (SUBSTRING({0}, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] = {0}) AND ({0} IS NOT NULL) AND ([Extent1].[item_no] = [Extent4].[item_no])
 LEFT JOIN t_bd_color_code color ON [Extent2].color_id=color.color_id
	LEFT JOIN t_bd_size_code size ON [Extent2].size_id = size.size_id
	LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
  LEFT JOIN dbo.t_bd_item_cls cls ON cls.item_clsno=[Extent1].item_clsno
  LEFT JOIN dbo.t_bd_item_brand bdd ON bdd.item_brand=[Extent1].item_brand
    LEFT OUTER JOIN  (SELECT 
        [Extent5].[trade_type] AS [trade_type]
        FROM [dbo].[t_bd_branch_info] AS [Extent5]
        WHERE {0} = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
    LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no1], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]
        FROM   (SELECT 
            {0} AS [p__linq__3], 
            [Distinct1].[item_no] AS [item_no]
            FROM ( SELECT DISTINCT 
                [Extent6].[item_no] AS [item_no]
                FROM  [dbo].[t_im_stock_target] AS [Extent6]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]
                WHERE (([Extent6].[branch_no] = {0}) AND ( NOT ([Extent6].[branch_no] IS NULL OR {0} IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND ({0} IS NULL))
            )  AS [Distinct1] ) AS [Project3]
        CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]
            FROM ( SELECT 
                [Extent8].[item_no] AS [item_no], 
                [Extent9].[place_no] AS [place_no], 
                [Extent9].[place_name] AS [place_name], 
                [Extent9].[status] AS [status]
                FROM  [dbo].[t_im_stock_target] AS [Extent8]
                INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]
                WHERE ((([Extent8].[branch_no] = {0}) AND ( NOT ([Extent8].[branch_no] IS NULL OR {0} IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND ({0} IS NULL))) AND (([Project3].[item_no] = [Extent8].[item_no]) OR (([Project3].[item_no] IS NULL) AND ([Extent8].[item_no] IS NULL)))
            )  AS [Project4]
            ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS [Apply1] ON [Extent1].[item_no] = [Apply1].[item_no1]
    LEFT OUTER JOIN  (SELECT [Limit2].[item_no] AS [item_no], [Limit2].[C1] AS [C1]
        FROM   (SELECT 
            {0} AS [p__linq__4], 
            [Distinct2].[comb_item_no] AS [comb_item_no]
            FROM ( SELECT DISTINCT 
                [Extent10].[comb_item_no] AS [comb_item_no]
                FROM   [dbo].[t_bd_item_combsplit] AS [Extent10]
                INNER JOIN [dbo].[t_bd_item_info] AS [Extent11] ON [Extent10].[comb_item_no] = [Extent11].[item_no]
                INNER JOIN [dbo].[t_im_branch_stock] AS [Extent12] ON [Extent11].[item_no] = [Extent12].[item_no]
                WHERE (N'4' = [Extent11].[combine_sta]) AND ([Extent11].[combine_sta] IS NOT NULL) AND ([Extent12].[branch_no] = {0}) AND ({0} IS NOT NULL)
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
                WHERE ([Extent15].[branch_no] = {0}) AND ({0} IS NOT NULL) AND ([Project6].[comb_item_no] = [Filter5].[comb_item_no])
            )  AS [Project7]
            ORDER BY [Project7].[item_no] ASC ) AS [Limit2] ) AS [Apply2] ON [Extent1].[item_no] = [Apply2].[item_no] where 1=1 ", "@stockNo");

            // Data rights filter rows only when price data authorization is on; otherwise this
            // stage passes every item regardless of the operator.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                // The operator's rights decide which extra conditions are appended; each right
                // carries a type and a list of brand or class codes.
                var dataRights = GrantSrv.GetDataRights(curOperId);

                // An operator with no rights at all gets "1=0", which makes the query return no
                // rows, so an empty rights list denies everything instead of allowing everything.
                if (dataRights.Count > 0)
                {
                    //如果找到全部权限就不过滤了
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.All))
                    {
                        // Every Brand or Cls right with a non-empty code list adds its own AND
                        // condition, so several rights narrow the result further rather than
                        // widening it. Rights of other types, or with empty lists, add nothing.
                        foreach (var item in dataRights)
                        {
                            if (item.dataRightType == DataRightType.Brand && item.typeList.Count > 0)
                            {
                                // The setting defaults to "0" when it is not set, which selects
                                // the prefix match below.
                                string brandOneLevel6Bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The returned text is placed inside IN ( ... ) as it is, so it
                                // must form a valid SQL value list.
                                string brandList = ListToString(item.typeList);
                                // With the setting "1", brand codes are matched exactly; for
                                // example, a list entry 01 admits only items whose item_brand is
                                // exactly 01.
                                if ("1".Equals(brandOneLevel6Bit))
                                {
                                    strSql += string.Format(" and [Extent1].item_brand in ({0})", brandList);

                                }
                                else
                                {
                                    // Otherwise a code matches the first one or two characters of
                                    // item_brand. With 01 in the list, brand 0123 passes because
                                    // SUBSTRING(...,1,2) gives 01, and with 0 in the list any
                                    // brand starting with 0 passes.
                                    strSql += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", brandList);
                                }
                            }

                            if (item.dataRightType == DataRightType.Cls && item.typeList.Count > 0)
                            {
                                string clsList = ListToString(item.typeList);
                                // Class codes always use the one-or-two-character prefix match,
                                // with no exact-match setting; for example, an entry 1 admits
                                // classes 1, 10 and 105.
                                strSql += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", clsList);
                            }
                        }
                    }
                }
                else
                {
                    strSql += string.Format(" and 1=0");
                }
            }


            // Both parameters are always sent because the SQL text always references @stockNo and
            // always gets the @itemBarcode condition. Null inputs are bound as empty strings,
            // which SQL then compares like any other value rather than as NULL.
            var sqlParams = new List<SqlParameter>
            {
                new SqlParameter("@stockNo", stockNo ?? string.Empty),
                new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty)
            };

            // A null or empty list adds no item filter, so only the data rights, barcode and sale
            // flag conditions limit the result.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                var itemNoNames = new List<string>();
                // Each list entry gets its own numbered parameter, so the values stay out of the
                // SQL text; for example, two entries yield @itemNo0 and @itemNo1. A null entry is
                // bound as an empty string.
                for (int i = 0; i < lstItemNo.Count; i++)
                {
                    string paramName = "@itemNo" + i;
                    itemNoNames.Add(paramName);
                    sqlParams.Add(new SqlParameter(paramName, lstItemNo[i] ?? string.Empty));
                }
                // For two entries, joining the names gives "@itemNo0,@itemNo1", the list used in
                // each IN clause below.
                string strLstItemno = string.Join(",", itemNoNames);

                // A value matches if it equals the item number, the sub number, item_supcust,
                // item_rem or the barcode, so one entry can find an item by any of these fields.
                // The same parameters are reused in all five IN lists.
                strSql += string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", strLstItemno);
            }
            // This barcode condition is always appended, so every returned row carries exactly
            // this barcode.
            strSql += " and [Extent2].item_barcode = @itemBarcode";

            // Items with sale_flag 2 or 3 are excluded. Because SQL treats a comparison with NULL
            // as unknown, rows with a null sale_flag are excluded too.
            strSql += string.Format(" and [Extent1].sale_flag !=2  and [Extent1].sale_flag !=3 ", itemBarcode);

            // The assembled text runs as a plain command with every parameter collected above; the
            // conditions appended to "where 1=1" all combine with AND.
            DataTable dt = Repository.Database.SqlQueryForDatatable(strSql, CommandType.Text, sqlParams.ToArray());
            var lstItems = new List<InnerItemInfo>();
            // Each column read below must appear under that name in the SELECT list, since
            // indexing a DataRow by an unknown column name throws.
            foreach (DataRow dr in dt.Rows)
            {
                // Values are converted through SIConverter according to the target field type.
                // not_sale_days is handled separately: null or DBNull is read as 0, and
                // Convert.ToInt16 throws for a value outside the Int16 range or one that is not
                // numeric.
                InnerItemInfo item = new InnerItemInfo
                {
                    item_no = SIConverter.TryStr(dr["item_no"]),
                    item_name = SIConverter.TryStr(dr["item_name"]),
                    item_subno = SIConverter.TryStr(dr["item_subno"]),
                    item_size = SIConverter.TryStr(dr["item_size"]),
                    price = SIConverter.TryDec(dr["price"]),
                    item_sup_flag = SIConverter.TryStr(dr["item_sup_flag"]),
                    item_barcode = SIConverter.TryStr(dr["item_barcode"]),
                    item_rem = SIConverter.TryStr(dr["item_rem"]),
                    item_supcust = SIConverter.TryStr(dr["item_supcust"]),
                    item_clsno = SIConverter.TryStr(dr["item_clsno"]),
                    item_brand = SIConverter.TryStr(dr["item_brand"]),
                    unit_no = SIConverter.TryStr(dr["unit_no"]),
                    valid_days = SIConverter.TryDec(dr["valid_days"]),
                    pro_code1 = SIConverter.TryStr(dr["pro_code1"]),
                    pro_code2 = SIConverter.TryStr(dr["pro_code2"]),
                    pro_code3 = SIConverter.TryStr(dr["pro_code3"]),
                    pro_code4 = SIConverter.TryStr(dr["pro_code4"]),
                    pro_code5 = SIConverter.TryStr(dr["pro_code5"]),
                    pro_code6 = SIConverter.TryStr(dr["pro_code6"]),
                    main_supcust = SIConverter.TryStr(dr["main_supcust"]),
                    purchase_spec = SIConverter.TryDec(dr["purchase_spec"]),
                    shipment_spec = SIConverter.TryDec(dr["shipment_spec"]),
                    purchase_tax = SIConverter.TryDec(dr["purchase_tax"]),
                    sale_tax = SIConverter.TryDec(dr["sale_tax"]),
                    combine_sta = SIConverter.TryStr(dr["combine_sta"]),
                    item_stock = SIConverter.TryStr(dr["item_stock"]),
                    status = SIConverter.TryStr(dr["status"]),
                    try_flag = SIConverter.TryStr(dr["try_flag"]),
                    stock_type = SIConverter.TryStr(dr["stock_type"]),
                    product_area = SIConverter.TryStr(dr["product_area"]),
                    package_ratio = SIConverter.TryInt(dr["package_ratio"]),
                    not_sale_days = Convert.ToInt16(dr["not_sale_days"] == null || dr["not_sale_days"] == DBNull.Value ? "0" : dr["not_sale_days"].ToString()),
                    place_no = SIConverter.TryStr(dr["place_no"]),
                    place_name = SIConverter.TryStr(dr["place_name"]),
                    item_picture = SIConverter.TryStr(dr["item_picture"]),
                    fabric_no = SIConverter.TryStr(dr["fabric_no"]),
                    lining_no = SIConverter.TryStr(dr["lining_no"]),
                    color_id = SIConverter.TryStr(dr["color_id"]),
                    color_name = SIConverter.TryStr(dr["color_name"]),
                    size_id = SIConverter.TryStr(dr["size_id"]),
                    size_name = SIConverter.TryStr(dr["size_name"]),
                    lining_name = SIConverter.TryStr(dr["lining_name"]),
                    fabric_name = SIConverter.TryStr(dr["fabric_name"]),
                    item_brandname = SIConverter.TryStr(dr["item_brandname"]),
                    item_clsname = SIConverter.TryStr(dr["item_clsname"]),
                };
                lstItems.Add(item);
            }
            // Entries keep the order in which the query returned the rows. The outer SELECT has no
            // ORDER BY, so that order is not fixed.
            return lstItems;
        }
    }
}
