/*
 * Builds and runs one raw SQL query that returns the items carrying a given barcode for a branch,
 * together with each item's storage place and its colour, size, fabric, lining, class and brand
 * names, and maps every result row to an InnerItemInfo. GetItemsWithPlacesForPublic assembles the
 * statement from a fixed SELECT, then appends AND filters for the operator's brand and class data
 * rights, an optional item-number list, and the barcode. Every value reaches the database as a
 * SqlParameter. AddListParameters names each list parameter from the running count of the shared
 * parameter list, so it must be called on that same list that is finally executed.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Pur;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
	public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
	{
        /// <summary>
        /// Returns one InnerItemInfo per result row, in the order the database returns them. Rows
        /// come from an inner join of item info with item barcodes, so an item appears only through
        /// a barcode row equal to itemBarcode. The data-rights filter is applied only when the
        /// price data-authorization setting is on, and lstItemNo narrows the result only when it is
        /// non-empty.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // The fixed SELECT ends in "where 1=1" so that each later filter can be appended as "
            // and ...". Branch prices join on the first four characters of @stockNo, and branch
            // stock joins on the whole value. The place subquery keeps, for each item with a stock
            // target in the branch, the single place whose status sorts lowest (TOP 1 ordered by
            // status), so place columns never multiply an item's rows.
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
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null stockNo is sent as an empty string rather than DBNull, so the "@stockNo IS
            // NULL" branches inside the SQL never match.
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));

            if (base.sysSetSrv.UsePriceDataAuthorization())
            {
                // The rights list holds one entry per right type granted to the operator, and it
                // decides every filter appended in this block.
                List<DataRight> authorities = base.GrantSrv.GetDataRights(curOperId);
                // An operator with no rights entries at all falls through to the else branch below
                // and gets no rows.
                if (authorities.Count > 0)
                {
                    // Any NO_AUTHORIZATION entry switches off brand and class filtering
                    // altogether, even if BRAND or CLS entries are also present.
                    if (!authorities.Any(e => e.dataRightType == DataRightType.NO_AUTHORIZATION))
                    {
                        // Each qualifying entry appends its own AND clause, so an item must pass
                        // every brand and every class entry. An entry whose typeList is empty adds
                        // nothing.
                        foreach (var e in authorities)
                        {
                            if (e.dataRightType == DataRightType.BRAND && e.typeList.Count > 0)
                            {
                                // The system value brand_one_level_6bit defaults to "0" when
                                // unset, which selects the prefix match below.
                                var isOneLevel = base.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The parameter names are added to the shared list now, so they
                                // exist whichever clause form is chosen next.
                                var res = AddListParameters(parameters, e.typeList);
                                if ("1".Equals(isOneLevel))
                                {
                                    // With the setting "1", a granted brand code must equal
                                    // item_brand exactly.
                                    sql += string.Format(" and [Extent1].item_brand in ({0})", res);
                                }
                                else
                                {
                                    // Otherwise brand codes act as one- or two-character prefixes,
                                    // and the same parameters appear in both IN lists. Example:
                                    // granted codes "1" and "23" admit brand "1AB" through its
                                    // first character and "23X" through its first two, but not
                                    // "2AB".
                                    sql += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", res);
                                }
                            }
                            if (e.dataRightType == DataRightType.CLS && e.typeList.Count > 0)
                            {
                                var res = AddListParameters(parameters, e.typeList);
                                // Class codes use the same one- or two-character prefix match
                                // against item_clsno, with no exact-match setting.
                                sql += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", res);
                            }
                        }
                    }
                }
                else
                {
                    // Appending "and 1=0" keeps the query valid while making it return no rows.
                    sql += string.Format(" and 1=0");
                }
            }
            // Each string in lstItemNo is tried against five identifiers. An item passes if any
            // one of item_no, item_subno, item_supcust, item_rem or the barcode equals any value
            // in the list.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                string queryItemNo = AddListParameters(parameters, lstItemNo);
                // The same comma-joined parameter names fill all five IN lists, so each value is
                // bound once and read five times.
                sql += string.Format(@" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", queryItemNo);
            }
            // The barcode condition is always appended, after every other filter, so the result is
            // limited to rows for this one barcode.
            sql += " and [Extent2].item_barcode = @itemBarcode";
            // @itemBarcode is not an "@p" name, so adding it after the list parameters cannot
            // clash with names built from the parameter count.
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // The finished statement and all parameters collected above run as one text command,
            // which fills a DataTable.
            DataTable resTable = base.Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, parameters.ToArray());
            List<InnerItemInfo> ret = new List<InnerItemInfo>();
            // Only a subset of the selected columns is read here. Each value goes through the
            // SIConverter helpers, except not_sale_days.
            foreach (DataRow r in resTable.Rows)
            {
                InnerItemInfo item = new InnerItemInfo();
                item.item_no = SIConverter.TryStr(r["item_no"]);
                item.item_name = SIConverter.TryStr(r["item_name"]);
                item.item_subno = SIConverter.TryStr(r["item_subno"]);
                item.item_size = SIConverter.TryStr(r["item_size"]);
                item.price = SIConverter.TryDec(r["price"]);
                item.item_sup_flag = SIConverter.TryStr(r["item_sup_flag"]);
                item.item_barcode = SIConverter.TryStr(r["item_barcode"]);
                item.item_rem = SIConverter.TryStr(r["item_rem"]);
                item.item_supcust = SIConverter.TryStr(r["item_supcust"]);
                item.item_clsno = SIConverter.TryStr(r["item_clsno"]);
                item.item_brand = SIConverter.TryStr(r["item_brand"]);
                item.unit_no = SIConverter.TryStr(r["unit_no"]);
                item.valid_days = SIConverter.TryDec(r["valid_days"]);
                item.pro_code1 = SIConverter.TryStr(r["pro_code1"]);
                item.pro_code2 = SIConverter.TryStr(r["pro_code2"]);
                item.pro_code3 = SIConverter.TryStr(r["pro_code3"]);
                item.pro_code4 = SIConverter.TryStr(r["pro_code4"]);
                item.pro_code5 = SIConverter.TryStr(r["pro_code5"]);
                item.pro_code6 = SIConverter.TryStr(r["pro_code6"]);
                item.main_supcust = SIConverter.TryStr(r["main_supcust"]);
                item.purchase_spec = SIConverter.TryDec(r["purchase_spec"]);
                item.shipment_spec = SIConverter.TryDec(r["shipment_spec"]);
                item.purchase_tax = SIConverter.TryDec(r["purchase_tax"]);
                item.sale_tax = SIConverter.TryDec(r["sale_tax"]);
                item.combine_sta = SIConverter.TryStr(r["combine_sta"]);
                item.item_stock = SIConverter.TryStr(r["item_stock"]);
                item.status = SIConverter.TryStr(r["status"]);
                item.try_flag = SIConverter.TryStr(r["try_flag"]);
                item.stock_type = SIConverter.TryStr(r["stock_type"]);
                item.product_area = SIConverter.TryStr(r["product_area"]);
                // package_ratio is the only column read as an int through SIConverter.
                item.package_ratio = SIConverter.TryInt(r["package_ratio"]);
                // A database NULL arrives as DBNull and becomes "0". Otherwise the value's text is
                // parsed by Convert.ToInt16, which throws if that text is not an integer or lies
                // outside the Int16 range of -32768 to 32767.
                item.not_sale_days = Convert.ToInt16(r["not_sale_days"] == null || r["not_sale_days"] == DBNull.Value ? "0" : r["not_sale_days"].ToString());
                // The place columns come from the left-joined place subquery. An item with no
                // stock target in the branch has DBNull here.
                item.place_no = SIConverter.TryStr(r["place_no"]);
                item.place_name = SIConverter.TryStr(r["place_name"]);
                item.item_picture = SIConverter.TryStr(r["item_picture"]);
                item.fabric_no = SIConverter.TryStr(r["fabric_no"]);
                item.lining_no = SIConverter.TryStr(r["lining_no"]);
                item.color_id = SIConverter.TryStr(r["color_id"]);
                item.color_name = SIConverter.TryStr(r["color_name"]);
                item.size_id = SIConverter.TryStr(r["size_id"]);
                item.size_name = SIConverter.TryStr(r["size_name"]);
                item.lining_name = SIConverter.TryStr(r["lining_name"]);
                item.fabric_name = SIConverter.TryStr(r["fabric_name"]);
                item.item_brandname = SIConverter.TryStr(r["item_brandname"]);
                item.item_clsname = SIConverter.TryStr(r["item_clsname"]);
                ret.Add(item);
            }
            // An empty list is returned when no row matches, including when the operator has no
            // rights entries.
            return ret;
        }

        private static string AddListParameters(List<SqlParameter> parameters, List<string> values)
        {
            List<string> names = new List<string>();
            foreach (string value in values)
            {
                // The name is taken before the Add, so it uses the list's index for the new
                // parameter. The next call continues from the new count.
                string name = "@p" + parameters.Count;
                parameters.Add(new SqlParameter(name, value ?? string.Empty));
                names.Add(name);
            }
            // The caller puts this text inside "in (...)", so the IN list contains exactly the
            // parameter names added by this call.
            return string.Join(",", names);
        }
    }
}
