/*
 * Looks up the items that carry a given barcode in one stock location and returns them as
 * InnerItemInfo objects, each with a branch-level price and a preferred storage place. A fixed SQL
 * query joins item master, barcodes, branch prices, branch stock, branch trade type, the first
 * stock target place and combined-item stock. Filters are then appended as text: the operator's
 * data rights when price data authorization is enabled, an optional list of item keys, and the
 * barcode. Caller values go in as SqlParameter objects, while data-right lists are written into
 * the SQL text. The resulting DataTable rows are copied field by field into the returned list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common.Constants;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns one InnerItemInfo per row the query yields, in whatever order SQL Server
        /// produces, since the outer SELECT has no ORDER BY. stockNo selects the stock, trade type
        /// and places, and its first four characters select the branch prices. curOperId is
        /// consulted only when price data authorization is on.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A null stockNo is sent as an empty string, so the parameter is never NULL in the
            // query. SUBSTRING of '' is '', so the branch price join then compares branch_no with
            // ''.
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));
            // The trailing where 1=1 lets each appended filter start with " and". The inner join
            // to barcodes gives one row per barcode of an item. Project1 is joined on 1=1, so each
            // trade_type row found for stockNo pairs with every item row, and with none found
            // trade_type is NULL and the '8' test fails. C4 is the branch price when a branch
            // price row with a non-null price exists; otherwise it is 0 for trade_type '8' and the
            // master price for any other trade type. place_no and place_name come from the one
            // stock target with the lowest place status.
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
    [Extent1].[lining_no] AS [lining_no]
    FROM       [dbo].[t_bd_item_info] AS [Extent1]
    INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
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

            // When price data authorization is off, no right-based filter is added and every item
            // with the barcode can be returned.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                List<DataRight> dataRights = GrantSrv.GetDataRights(curOperId);
                if (dataRights.Count > 0)
                {
                    // A single right of type DataRightType.商品 skips all brand and category filters
                    // for this operator.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.商品))
                    {
                        // Each qualifying right appends its own AND clause, so two brand rights
                        // must both hold for a row. Rights of other types, and rights with an
                        // empty typeList, add nothing.
                        foreach (DataRight dr in dataRights)
                        {
                            //品牌权限
                            if (dr.dataRightType == DataRightType.品牌 && dr.typeList.Count > 0)
                            {
                                // Only the value "1" of the brand_one_level_6bit setting selects
                                // exact brand matching; any other value uses prefix matching.
                                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The text from ListToString is placed inside the IN parentheses
                                // as is, not as parameters, so it has to be a valid SQL value
                                // list.
                                string typestr = ListToString(dr.typeList);
                                if ("1".Equals(brand_one_level_6bit))
                                {
                                    sql += string.Format(" and [Extent1].item_brand in ({0})", typestr);
                                }
                                else
                                {
                                    // A brand matches when its first character or its first two
                                    // characters appear in the list; for example brand 'AB12'
                                    // matches a list containing 'A' or 'AB'.
                                    sql += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", typestr);
                                }
                            }
                            //品类
                            if (dr.dataRightType == DataRightType.品类 && dr.typeList.Count > 0)
                            {
                                string typestr = ListToString(dr.typeList);
                                // Categories use the same one- or two-character prefix rule on
                                // item_clsno; for example '0103' matches a list containing '0' or
                                // '01'.
                                sql += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", typestr);
                            }
                        }
                    }
                }
                else
                {
                    // Makes the WHERE clause false, so an operator with no data rights at all gets
                    // an empty list while authorization is on.
                    sql += string.Format(" and 1=0");
                }
            }


            // A null or empty lstItemNo adds no key filter, and only the barcode condition narrows
            // the items.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                List<string> itemParamNames = new List<string>();
                // Each key gets its own numbered parameter; for example ["A", "B"] gives @itemNo0
                // and @itemNo1. Null entries are sent as empty strings, so they match only empty
                // column values.
                for (int index = 0; index < lstItemNo.Count; index++)
                {
                    string paramName = "@itemNo" + index;
                    itemParamNames.Add(paramName);
                    parameters.Add(new SqlParameter(paramName, lstItemNo[index] ?? string.Empty));
                }
                string valuesstr = string.Join(",", itemParamNames);
                // A key matches a row when it equals the item number, sub number, item_supcust,
                // item_rem or barcode. The same parameter names are reused in all five IN lists,
                // so each value is sent once. This clause is ANDed with the right-based filters
                // above.
                sql += string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", valuesstr);
            }

            // The barcode condition is always appended, so only rows whose barcode equals
            // itemBarcode survive, and an item with several barcodes appears with this one only. A
            // null itemBarcode is sent as '' and matches only empty barcodes.
            sql += " and [Extent2].item_barcode = @itemBarcode";
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            // The assembled text and every parameter collected above, @stockNo, any @itemNoN and
            // @itemBarcode, go out together in one command.
            DataTable itemDT = Repository.Database.SqlQueryForDatatable(sql, CommandType.Text, parameters.ToArray());

            List<InnerItemInfo> list = new List<InnerItemInfo>();
            InnerItemInfo itemInfo;
            // Each DataRow becomes a new InnerItemInfo and none are merged, so an item that comes
            // back on several rows appears several times in the list.
            foreach (DataRow row in itemDT.Rows)
            {
                // Only these columns are read into the result. Of the computed price and stock
                // columns C1 to C22 only the branch price C4 is copied.
                itemInfo = new InnerItemInfo();
                itemInfo.item_no = SIConverter.TryStr(row["item_no"]);
                itemInfo.item_name = SIConverter.TryStr(row["item_name"]);
                itemInfo.item_subno = SIConverter.TryStr(row["item_subno"]);
                itemInfo.item_size = SIConverter.TryStr(row["item_size"]);
                // This is the computed branch price C4, not the item master price column that the
                // query also returns under the name price.
                itemInfo.price = SIConverter.TryDec(row["C4"]);
                itemInfo.item_sup_flag = SIConverter.TryStr(row["item_sup_flag"]);
                itemInfo.item_barcode = SIConverter.TryStr(row["item_barcode"]);
                itemInfo.item_rem = SIConverter.TryStr(row["item_rem"]);
                itemInfo.item_supcust = SIConverter.TryStr(row["item_supcust"]);
                itemInfo.item_clsno = SIConverter.TryStr(row["item_clsno"]);
                itemInfo.item_brand = SIConverter.TryStr(row["item_brand"]);
                itemInfo.unit_no = SIConverter.TryStr(row["unit_no"]);
                itemInfo.valid_days = SIConverter.TryDec(row["valid_days"]);
                itemInfo.pro_code1 = SIConverter.TryStr(row["pro_code1"]);
                itemInfo.pro_code2 = SIConverter.TryStr(row["pro_code2"]);
                itemInfo.pro_code3 = SIConverter.TryStr(row["pro_code3"]);
                itemInfo.pro_code4 = SIConverter.TryStr(row["pro_code4"]);
                itemInfo.pro_code5 = SIConverter.TryStr(row["pro_code5"]);
                itemInfo.pro_code6 = SIConverter.TryStr(row["pro_code6"]);
                itemInfo.main_supcust = SIConverter.TryStr(row["main_supcust"]);
                itemInfo.purchase_spec = SIConverter.TryDec(row["purchase_spec"]);
                itemInfo.shipment_spec = SIConverter.TryDec(row["shipment_spec"]);
                itemInfo.purchase_tax = SIConverter.TryDec(row["purchase_tax"]);
                itemInfo.sale_tax = SIConverter.TryDec(row["sale_tax"]);
                itemInfo.combine_sta = SIConverter.TryStr(row["combine_sta"]);
                itemInfo.item_stock = SIConverter.TryStr(row["item_stock"]);
                itemInfo.status = SIConverter.TryStr(row["status"]);
                itemInfo.try_flag = SIConverter.TryStr(row["try_flag"]);
                itemInfo.stock_type = SIConverter.TryStr(row["stock_type"]);

                itemInfo.product_area = SIConverter.TryStr(row["product_area"]);
                itemInfo.package_ratio = SIConverter.TryInt(row["package_ratio"]);
                // A DBNull not_sale_days becomes 0. Any other value goes through its string form
                // into Convert.ToInt16, which throws on text that is not a whole number within the
                // Int16 range.
                itemInfo.not_sale_days = Convert.ToInt16(row["not_sale_days"] == null || row["not_sale_days"] == DBNull.Value ? "0" : row["not_sale_days"].ToString());
                // place_no and place_name come back as DBNull for an item with no stock target
                // place in this stock, because Apply1 is left-joined.
                itemInfo.place_no = SIConverter.TryStr(row["place_no"]);
                itemInfo.place_name = SIConverter.TryStr(row["place_name"]);
                itemInfo.item_picture = SIConverter.TryStr(row["item_picture"]);
                itemInfo.fabric_no = SIConverter.TryStr(row["fabric_no"]);
                itemInfo.lining_no = SIConverter.TryStr(row["lining_no"]);
                list.Add(itemInfo);
            }
            // The list is empty when no row matched, including when the data-right check added the
            // always-false clause.
            return list;
        }
    }
}
