/*
 * Looks up item master rows for one stock location and one barcode, overlays branch-level prices
 * on them, and copies the results into InnerItemInfo objects. It also recomputes quantities and
 * amounts in a barcode detail table. GetItemsWithNoPlacesForPublic starts from one fixed SQL text
 * and appends WHERE clauses for price data rights, an optional item-code list and the barcode.
 * Every value goes into SqlParameter objects, with list values added through AddInParameters, so
 * list entries are bound as parameters rather than written into the SQL text. The query runs
 * through SqlQueryForDatatable on the repository's database, and each returned row is copied field
 * by field. RefreshBarcodeDetailTable is independent and rewrites real_qty and sub_amt in place on
 * the DataTable it receives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Common;
using System.Data;
using System.Data.SqlClient;
using System.Data.Entity;


namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// Returns one InnerItemInfo per row of the query, and returns an empty list when nothing
        /// matches, including when the operator has no data rights. The branch stock join is not
        /// aggregated, so an item appears once for each branch stock row its stock number pattern
        /// matches. stockNo and itemBarcode may be null and are then bound as empty strings.
        /// lstItemNo may be null or empty to skip the item-code filter.
        /// </summary>
        protected List<EVMETOR.ESHOP5.Application.Core.InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // The innermost select inner-joins items to their barcode rows, so items without a
            // barcode row drop out. It left-joins the branch price row whose branch_no equals the
            // first four characters of @stockNo, and the branch stock rows whose branch_no matches
            // @stockNo as a LIKE pattern with ~ as escape. It also joins the trade_type of the
            // branch whose branch_no equals @stockNo. The middle select adds C1, the total
            // stock_qty over the same LIKE match. The outer select lets a non-null branch value
            // override the item value for each price column. The text ends with where 1=1 so every
            // later filter can start with and.
            String sql = @"SELECT 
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
    [Project3].[lining_no] AS [lining_no]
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
            [Project1].[trade_type] AS [trade_type]
            FROM     [dbo].[t_bd_item_info] AS [Extent1]
            INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
            LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent3] ON ([Extent3].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4))) AND (SUBSTRING(@stockNo, 0 + 1, 4) IS NOT NULL) AND ([Extent1].[item_no] = [Extent3].[item_no])
            LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent4] ON ([Extent4].[branch_no] LIKE @stockNo ESCAPE N'~') AND ([Extent1].[item_no] = [Extent4].[item_no])
            LEFT OUTER JOIN  (SELECT 
                [Extent5].[trade_type] AS [trade_type]
                FROM [dbo].[t_bd_branch_info] AS [Extent5]
                WHERE @stockNo = [Extent5].[branch_no] ) AS [Project1] ON 1 = 1
        )  AS [Project2]
    )  AS [Project3] where 1=1 ";

            // Holds every parameter for the final command. AddInParameters names its entries from
            // this list's current Count, so the same list must be passed to every call.
            List<SqlParameter> parameters = new List<SqlParameter>();

            //权限限制
            if (this.sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights are looked up per operator. An empty result appends 1=0 below, so an
                // operator with no rights at all gets no rows.
                var dataRights = GrantSrv.GetDataRights(curOperId);
                if (dataRights.Count > 0)
                {
                    // A single noUse right lifts every restriction, so no brand or class filter is
                    // added even if other rights carry lists.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.noUse))
                    {
                        // Each qualifying right appends its own and clause, so two brand rights
                        // must both match. Rights with an empty typeList add nothing.
                        foreach (DataRight item in dataRights)
                        {
                            if (item.dataRightType == DataRightType.brand && item.typeList.Count > 0)
                            {
                                // The system value brand_one_level_6bit, defaulting to "0",
                                // chooses between exact brand matching and prefix matching.
                                string value = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                // The prefix form uses the same parameter names in both IN lists,
                                // which works because a named parameter can appear several times
                                // in one command.
                                string ss = AddInParameters(parameters, item.typeList);
                                // Suppose typeList holds A and 12 and the value is not "1". Brand
                                // A07 matches through its first character and brand 123 through
                                // its first two. In exact mode only a brand equal to A or 12 would
                                // match.
                                if ("1".Equals(value))
                                {
                                    sql = sql + string.Format(@" and [Project3].item_brand in ({0})", ss);
                                }
                                else
                                {
                                    //1位，2位往往是厂家，3位往往是各个产品线
                                    sql = sql + string.Format(@" and ( SUBSTRING([Project3].item_brand,1,1) in ({0})  or  SUBSTRING([Project3].item_brand,1,2) in ({0}))", ss);
                                }
                            }
                            // Class rights have no exact mode. They always test the one- or
                            // two-character prefix of item_clsno against the list.
                            if (item.dataRightType == DataRightType.coder && item.typeList.Count > 0)
                            {
                                string ss = AddInParameters(parameters, item.typeList);
                                // For a list containing 01 and a class of 0103,
                                // SUBSTRING(item_clsno,1,2) gives 01 and the row passes.
                                sql = sql + string.Format(@" and (  SUBSTRING([Project3].item_clsno,1,1)  in ({0})  or  SUBSTRING([Project3].item_clsno,1,2) in ({0}))", ss);
                            }
                        }
                    }

                }
                else
                {
                    // 1=0 is false for every row, so the query still runs but returns an empty
                    // table.
                    sql = sql + string.Format(@" and 1=0");
                }
            }

            // A null list and an empty list both skip this filter. The Count check also keeps
            // AddInParameters from producing an empty IN list, which SQL Server would reject as a
            // syntax error.
            if (lstItemNo != null)
            {
                if (lstItemNo.Count > 0)
                {
                    string lstItmNo = AddInParameters(parameters, lstItemNo);
                    // One set of parameters is compared against five columns. An entry lets a row
                    // through if it equals that row's item number, sub number, item_supcust,
                    // item_rem or barcode.
                    sql = sql + string.Format(@" and ([Project3].item_no in ({0}) or [Project3].item_subno in ({0}) or [Project3].item_supcust in ({0}) or [Project3].item_rem in ({0}) or [Project3].item_barcode in ({0}))", lstItmNo);
                }
            }

            // The barcode filter is always applied, so even without lstItemNo only rows for this
            // one barcode come back. A null itemBarcode is bound as an empty string and matches
            // only rows whose barcode is empty.
            sql = sql + @" and [Project3].item_barcode = @itemBarcode";

            // stockNo is bound once but used as a LIKE pattern in the stock joins, as an exact
            // branch_no for trade_type, and through its first four characters for branch prices. A
            // SqlParameter whose value is null is not sent at all, so the empty-string fallback
            // keeps @stockNo defined.
            parameters.Add(new System.Data.SqlClient.SqlParameter("@stockNo", stockNo ?? string.Empty));
            parameters.Add(new System.Data.SqlClient.SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));

            // The query runs on the repository's database and is loaded into a DataTable. Row
            // columns carry the outer select's aliases, which is why the mapping reads the
            // effective price from C4.
            System.Data.DataTable dt = EVMETOR.ESHOP5.Common.EFExtensions.SqlQueryForDatatable(
                 this.Repository.Database, 
                 sql,
                 CommandType.Text,
                 parameters.ToArray());

            // The result list is filled in the order SQL Server returns rows. The query has no
            // ORDER BY, so that order is not fixed.
            List<InnerItemInfo> itms = new List<InnerItemInfo>();

            foreach (DataRow row in dt.Rows)
            {
                // Each row gets a fresh object, and any field not assigned below keeps its
                // default.
                InnerItemInfo itm = new InnerItemInfo();
                itm.item_no = SIConverter.TryStr(row["item_no"]);
                itm.item_name = SIConverter.TryStr(row["item_name"]);
                itm.item_subno = SIConverter.TryStr(row["item_subno"]);
                itm.item_size = SIConverter.TryStr(row["item_size"]);
                // C4 falls back to the item price when no branch price row joined (branch_no and
                // item_no1 both null) or when that row's price is null. In that fallback, a branch
                // with trade_type 8 gets 0 instead. Otherwise the branch price wins. For an item
                // priced 10 with a branch row priced 8, the result is 8. With no branch row and
                // trade_type 8, the result is 0.
                itm.price = SIConverter.TryDec(row["C4"]);
                itm.item_sup_flag = SIConverter.TryStr(row["item_sup_flag"]);
                itm.item_barcode = SIConverter.TryStr(row["item_barcode"]);
                itm.item_rem = SIConverter.TryStr(row["item_rem"]);
                itm.item_supcust = SIConverter.TryStr(row["item_supcust"]);
                itm.item_clsno = SIConverter.TryStr(row["item_clsno"]);
                itm.item_brand = SIConverter.TryStr(row["item_brand"]);
                itm.unit_no = SIConverter.TryStr(row["unit_no"]);
                itm.valid_days = SIConverter.TryDec(row["valid_days"]);

                itm.pro_code1 = SIConverter.TryStr(row["pro_code1"]);
                itm.pro_code2 = SIConverter.TryStr(row["pro_code2"]);
                itm.pro_code3 = SIConverter.TryStr(row["pro_code3"]);
                itm.pro_code4 = SIConverter.TryStr(row["pro_code4"]);
                itm.pro_code5 = SIConverter.TryStr(row["pro_code5"]);
                itm.pro_code6 = SIConverter.TryStr(row["pro_code6"]);

                itm.main_supcust = SIConverter.TryStr(row["main_supcust"]);
                itm.purchase_spec = SIConverter.TryDec(row["purchase_spec"]);
                itm.shipment_spec = SIConverter.TryDec(row["shipment_spec"]);
                itm.purchase_tax = SIConverter.TryDec(row["purchase_tax"]);
                itm.sale_tax = SIConverter.TryDec(row["sale_tax"]);

                itm.combine_sta = SIConverter.TryStr(row["combine_sta"]);
                itm.item_stock = SIConverter.TryStr(row["item_stock"]);
                itm.status = SIConverter.TryStr(row["status"]);
                itm.try_flag = SIConverter.TryStr(row["try_flag"]);
                itm.stock_type = SIConverter.TryStr(row["stock_type"]);
                itm.product_area = SIConverter.TryStr(row["product_area"]);
                itm.package_ratio = SIConverter.TryInt(row["package_ratio"]);
                // not_sale_days passes through a string into Convert.ToInt16, so DBNull becomes 0.
                // A value outside -32768 to 32767, or one whose text is not a whole number, throws
                // rather than being clamped.
                itm.not_sale_days = Convert.ToInt16(row.IsNull("not_sale_days") ? "0" : row["not_sale_days"].ToString());
                itm.item_picture = SIConverter.TryStr(row["item_picture"]);
                itm.fabric_no = SIConverter.TryStr(row["fabric_no"]);
                itm.lining_no = SIConverter.TryStr(row["lining_no"]);
                
                // Rows are appended one by one, so the list length always equals the table's row
                // count.
                itms.Add(itm);
            }

            return itms;
        }

        private static string AddInParameters(List<SqlParameter> parameters, System.Collections.IEnumerable values)
        {
            List<string> names = new List<string>();
            foreach (object value in values)
            {
                // Names stay unique across calls because Count grows with every parameter added.
                // @stockNo and @itemBarcode are added only after all these calls and use different
                // names.
                string name = "@inVal" + parameters.Count;
                parameters.Add(new SqlParameter(name, Convert.ToString(value) ?? string.Empty));
                names.Add(name);
            }
            // An empty values sequence yields an empty string, which is why the callers check the
            // list count first.
            return string.Join(",", names);
        }

        /// <summary>
        /// Recomputes each row of the barcode detail table in place, setting real_qty to qty and
        /// sub_amt to qty times valid_price. The table needs columns named real_qty, qty, sub_amt,
        /// tax and valid_price, because the DataRow indexer throws for an unknown column name.
        /// </summary>
        protected override void RefreshBarcodeDetailTable(System.Data.DataTable bdTable)
        {
            // Rows are walked by index and written in place. No rows are added or removed, so the
            // count stays fixed during the loop.
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                System.Data.DataRow row = bdTable.Rows[i];
                // The second argument to SIConverter.TryDec is the fallback value used for that
                // column.
                decimal real_qty = SIConverter.TryDec(row["real_qty"], 1);//数量
                decimal qty = SIConverter.TryDec(row["qty"], 0);//数量
                decimal sub_amt = SIConverter.TryDec(row["sub_amt"], 0);//金额
                decimal tax = SIConverter.TryDec(row["tax"], 0);//税额
                decimal valid_price = SIConverter.TryDec(row["valid_price"], 0);//原始价格

                // real_qty takes qty's value, so any earlier real_qty in the row is replaced.
                row["real_qty"] = qty;//数量
                // sub_amt is rebuilt from qty and valid_price alone. For qty 3 at valid_price
                // 12.5, it becomes 37.5.
                row["sub_amt"] = (qty * valid_price);

            }
        }
    }
}
