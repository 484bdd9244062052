/*
 * Looks up the items that carry one barcode for one stock location and returns each with a storage
 * place. GetItemsWithPlacesForPublic builds a single SQL text. It starts from a fixed query that
 * joins the item, barcode, branch price, branch stock, branch info, place and combination tables.
 * It then appends WHERE clauses for the operator's brand and class rights, the optional list of
 * item codes and the barcode. Caller values travel as SqlParameters, while the rights lists from
 * ListToString are formatted straight into the text. The query runs through Repository.Database,
 * and each returned row is copied field by field into an InnerItemInfo.
 */
using EVMETOR.Common;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using Evmetor.Payments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Migrations;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// stockNo picks the branch price, stock and place rows, and curOperId picks the data
        /// rights. lstItemNo is an optional set of codes, any of which may match the item number,
        /// sub number, supplier code, remark or barcode. itemBarcode must equal the item's barcode.
        /// The result is an empty list when nothing matches, which includes the case where price
        /// authorization is on and the operator holds no rights.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo,
         string itemBarcode)
        {
            // The inner join to the barcode table gives one row per barcode of an item, not one
            // per item. Branch price is matched on the first four characters of @stockNo, so
            // "000101" gives branch "0001". Branch stock, trade type and places use the whole
            // value. place_no and place_name come from the one stock target row of this branch
            // with the lowest place status; when two places share that status, the query does not
            // fix which one is returned. The trailing where 1=1 lets every later filter start with
            // " and".
            var strSqlBase = @"SELECT 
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

            #region 商品价格授权：大类配置授权、小类配置授权
            // Rights filtering runs only when the system setting turns price data authorization
            // on; otherwise no rights clause is added and every item passes this stage.
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                // These are the data rights of the current operator, and their count decides
                // between filtering and blocking everything.
                List<DataRight> rights = GrantSrv.GetDataRights(curOperId);
                // An operator with at least one right is filtered by brand and class. An operator
                // with none falls to the else branch and gets no rows at all.
                if (rights.Count > 0)
                {
                    // A single price-type right among the operator's rights lifts all brand and
                    // class limits, so nothing is appended when one is present.
                    bool bNo1 = rights.Any(e => e.dataRightType == DataRightType.price);

                    if (!bNo1)
                    {
                        // Each qualifying right appends its own " and" clause, so two brand rights
                        // must both be met by a row. Rights of other types, or with an empty
                        // typeList, add nothing.
                        foreach (DataRight curRight in rights)
                        {
                            if (curRight.dataRightType == DataRightType.Brand && curRight.typeList.Count > 0)
                            {

                                // The setting falls back to "0" when it is absent. Only the exact
                                // value "1" switches brand matching from prefixes to whole codes.
                                var one = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                var sbrand = ListToString(curRight.typeList);

                                // In whole-code mode the full item_brand must appear in the list
                                // built from typeList.
                                if ("1".Equals(one))
                                {
                                    strSqlBase += string.Format(" and [Extent1].item_brand in ({0})", sbrand);
                                }
                                else
                                {
                                    // In prefix mode a brand passes when its first one or first
                                    // two characters are in the list. For example, brand "A12"
                                    // passes for a list entry "A1" or "A", but not for "A12".
                                    strSqlBase += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", sbrand);
                                }
                            }
                            // Class rights are checked independently of brand rights, so one right
                            // that is both kinds, or a mix of rights, adds both clauses.
                            if (curRight.dataRightType == DataRightType.Class && curRight.typeList.Count > 0)
                            {
                                var sclass = ListToString(curRight.typeList);
                                // Classes always match on a one- or two-character prefix of
                                // item_clsno. For example, class "0203" passes for an entry "02"
                                // or "0", whatever the brand setting says.
                                strSqlBase += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))",
                                    sclass);
                            }
                        }
                    }
                }
                else
                {
                    // The format string has no placeholder, so this simply appends " and 1=0",
                    // which makes the WHERE false for every row.
                    strSqlBase += string.Format(" and 1=0", string.Empty);
                }
            }

            #endregion


            // A null stockNo or itemBarcode is sent as an empty string, so @stockNo is never NULL
            // inside the query and the IS NULL branches of its comparisons never apply. A null
            // barcode therefore matches only barcodes stored as an empty string.
            var parameters = new List<SqlParameter>
            {
                new SqlParameter("@stockNo", stockNo ?? string.Empty),
                new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty)
            };

            // A null or empty list adds no code filter, and the barcode test alone selects the
            // rows.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                var itemNoNames = new List<string>();
                for (int i = 0; i < lstItemNo.Count; i++)
                {
                    // Each entry gets its own numbered parameter: ["A","B"] gives @itemNo0 and
                    // @itemNo1, and a null entry is sent as an empty string.
                    var paramName = "@itemNo" + i;
                    itemNoNames.Add(paramName);
                    parameters.Add(new SqlParameter(paramName, lstItemNo[i] ?? string.Empty));
                }
                var sItemNos = string.Join(",", itemNoNames);
                // The same placeholder list is tested against five columns, so an entry matching
                // any one of them keeps the row. This clause is ANDed with the barcode test below,
                // so a code match on a different barcode is still dropped.
                strSqlBase += string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", sItemNos);

            }
            // The barcode condition is appended after every other filter and applies on every
            // call, whatever the rights or code list.
            strSqlBase += " and [Extent2].item_barcode = @itemBarcode";

            // The full text and all parameters run as one plain text command. The DataTable is
            // read below by the column aliases of the SELECT list, so renaming an alias needs the
            // same change in the mapping.
            var dt = Repository.Database.SqlQueryForDatatable(strSqlBase, CommandType.Text, parameters.ToArray());
            var items = new List<InnerItemInfo>();
            // Rows are added in the order the database returns them, because the query has no
            // ORDER BY.
            foreach (DataRow dr in dt.Rows)
            {
                // not_sale_days becomes 0 when the column is null or DBNull. Any other value goes
                // through ToString and Convert.ToInt16: "15" gives 15, while text that is not a
                // whole number between -32768 and 32767 throws.
                var item = new InnerItemInfo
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
                    
                };
                // Each DataRow yields exactly one InnerItemInfo, so an item with several matching
                // rows appears that many times.
                items.Add(item);
            }

            // A new list is built on every call. It is empty when no row passed the rights, code
            // and barcode filters.
            return items;
        }
    }
}
