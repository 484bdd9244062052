/*
 * Loads the item rows for one barcode in one stock location, along with the branch-resolved price,
 * storage place and lookup names. A fixed SQL text joins item info to its barcodes and lookup
 * tables. Filters are then appended in a fixed order: brand and class limits from the operator's
 * data rights when price data authorization is on, an optional list of item numbers, and the
 * barcode. Values are passed as SqlParameter objects, except the data-right lists, which are
 * written into the text. Each row of the returned DataTable is copied field by field into an
 * InnerItemInfo.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO,OODetailDTO,OOOrderDTO,OOItemDTO,BaseBarcodeQtyDTO,t_im_sheet_master,t_im_sheet_detail>
    {
        #region 获取到商品对象给公共方法调用
        /// <summary>
        /// 获取商品信息对象
        /// </summary>
        /// <param name="stockNo">仓库编号</param>
        /// <returns></returns>
        protected List<InnerItemInfo> GetItemsWithPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            // Every optional join is LEFT, so an item still appears when it has no branch price,
            // stock row, place or lookup name. Branch prices match the first four characters of
            // @stockNo (for "000101", branch "0001"), while stock and place rows match the full
            // value. Price C4 takes the branch row's price when that row exists and the price is
            // non-null. Otherwise it takes the item's own price, or 0 when the branch's trade_type
            // is '8'. The place is the lowest-status place linked to the item in t_im_stock_target
            // for this branch. The trailing where 1=1 lets every later filter begin with and.
            string sql = @"SELECT 1 as C1, [Extent1].[item_no] AS [item_no], [Extent1].[item_name] AS [item_name], 
                               [Extent1].[item_subno] AS [item_subno], [Extent1].[item_size] AS [item_size], [Extent1].[price] AS [price], 
                               [Extent1].[item_sup_flag] AS [item_sup_flag], [Extent2].[item_barcode] AS [item_barcode], [Extent1].[item_rem] AS [item_rem], [Extent1].[item_supcust] AS [item_supcust], 
                               [Extent1].[item_clsno] AS [item_clsno], [Extent1].[item_brand] AS [item_brand], [Extent1].[unit_no] AS [unit_no], [Extent1].[valid_days] AS [valid_days], 
                               [Extent1].[pro_code1] AS [pro_code1], [Extent1].[pro_code2] AS [pro_code2], [Extent1].[pro_code3] AS [pro_code3], [Extent1].[pro_code4] AS [pro_code4], 
                               [Extent1].[pro_code5] AS [pro_code5], [Extent1].[pro_code6] AS [pro_code6], [Extent1].[main_supcust] AS [main_supcust], [Extent1].[purchase_spec] AS [purchase_spec], 
                               [Extent1].[shipment_spec] AS [shipment_spec], [Extent1].[purchase_tax] AS [purchase_tax], [Extent1].[sale_tax] AS [sale_tax], [Extent1].[combine_sta] AS [combine_sta], 
                               [Extent1].[item_stock] AS [item_stock], [Extent1].[status] AS [status], [Extent1].[try_flag] AS [try_flag], [Extent1].[stock_type] AS [stock_type], 
                               [Extent1].[product_area] AS [product_area], [Extent1].[package_ratio] AS [package_ratio], 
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
                                [Extent1].[not_sale_days] AS [not_sale_days], [Apply1].[place_no] AS [place_no], [Apply1].[place_name] AS [place_name], [Extent1].[item_picture] AS [item_picture],
                                [Extent1].[fabric_no] as [fabric_no],[Extent1].[lining_no] as [lining_no]
        ,[Extent2].color_id,color.color_name,[Extent2].size_id,size.size_name,lining.lining_name,fabric.fabric_name,cls.item_clsname,bdd.item_brandname
    FROM       [dbo].[t_bd_item_info] AS [Extent1]
    INNER JOIN [dbo].[t_bd_item_barcode] AS [Extent2] ON [Extent1].[item_no] = [Extent2].[item_no]
        left join t_bd_color_code color on [Extent2].color_id=color.color_id
        left join t_bd_size_code size on [Extent2].size_id = size.size_id
        left join t_bd_fabric_code fabric on [Extent1].fabric_no = fabric.fabric_id
        left join t_bd_lining_code lining on [Extent1].lining_no = lining.lining_id
    LEFT join dbo.t_bd_item_cls cls on cls.item_clsno=[Extent1].item_clsno
    LEFT join dbo.t_bd_item_brand bdd on bdd.item_brand=[Extent1].item_brand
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
            // A null stockNo is sent as an empty string, so the IS NOT NULL checks in the joins
            // pass and SUBSTRING yields an empty branch number, which matches only rows whose
            // branch number is empty.
            parameters.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));

            //根据操作员ID判断出操作权限 
            if (this.sysSetSrv.UsePriceDataAuthorization())
            {
                // Rights are looked up for the given operator only when the price data
                // authorization setting is on; when it is off, no brand or class limit is added
                // and every item can be returned.
                var dataRights = this.GrantSrv.GetDataRights(curOperId);
                if (dataRights.Count > 0)
                {
                    // Holding any Supcust right skips the whole loop, so brand and class limits
                    // are not applied to that operator even if such rights are also present.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.Supcust))
                    {
                        // Each qualifying right appends its own AND clause, so two brand rights
                        // narrow the result to items matching both lists, not either one.
                        foreach (var dataRight in dataRights)
                        {
                            if (dataRight.dataRightType == DataRightType.Brand)
                            {
                                // A right with an empty typeList adds no condition at all rather
                                // than blocking every item.
                                if (dataRight.typeList.Count > 0)
                                {
                                    // The system variable decides how listed brand codes are
                                    // compared with item brands; "0" is passed as its default.
                                    var level_6 = this.sysSetSrv
                                                      .GetSystemValByVarId("brand_one_level_6bit", "0");
                                    // The list text from ListToString goes straight inside IN
                                    // (...) rather than being bound as a parameter, so it has to
                                    // be valid SQL list syntax already.
                                    var levelStr = this.ListToString(dataRight.typeList);
                                    if ("1".Equals(level_6)) //是1显示6位
                                    {
                                        // With the setting at "1", the item's brand code must
                                        // equal one of the listed codes exactly.
                                        sql += string.Format(" and [Extent1].item_brand in ({0})", levelStr);
                                    }
                                    else
                                    {
                                        // Otherwise a listed code admits items whose brand starts
                                        // with it through the one- or two-character prefix: code
                                        // "A" admits brand "A12" and "AB" admits "AB3", while a
                                        // listed code of three or more characters can never match.
                                        sql += string.Format(" and (SUBSTRING([Extent1].item_brand,1,1) in ({0})  or SUBSTRING([Extent1].item_brand,1,2) in ({0}))", levelStr);
                                    }
                                }
                            }
                            // This is a separate if rather than else-if, but a right has only one
                            // dataRightType, so at most one of the two blocks runs for it.
                            if (dataRight.dataRightType == DataRightType.ItemClass)
                            {

                                if (dataRight.typeList.Count > 0)
                                {
                                    var levelStr = this.ListToString(dataRight.typeList);
                                    // Class rights always use the one- or two-character prefix
                                    // rule, regardless of the brand setting: right "01" admits
                                    // class "0103".
                                    sql += string.Format(" and ( SUBSTRING([Extent1].item_clsno,1,1) in ({0})  or SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", levelStr);
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Under authorization, an operator with no data rights gets 1=0. That makes
                    // the WHERE false for every row, so the method returns an empty list.
                    sql += string.Format(" and 1=0");
                }
            }

         

            // A null or empty list adds no item-number filter, and the barcode filter below still
            // applies.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                // Builds one placeholder per entry, e.g. ["X","Y"] gives "@itemNo0,@itemNo1". The
                // loop below binds the same indexes, so names and values line up.
                string lstNoStr = string.Join(",", lstItemNo.Select((itemNo, index) => "@itemNo" + index));
                for (int index = 0; index < lstItemNo.Count; index++)
                {
                    // Null entries are bound as empty strings.
                    parameters.Add(new SqlParameter("@itemNo" + index, lstItemNo[index] ?? string.Empty));
                }
                // The same placeholder list is used in five IN tests, so an entry matches an item
                // by number, sub-number, supplier code, remark or barcode.
                sql += string.Format(@" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent2].item_barcode in ({0}))", lstNoStr);
            }

            // Always appended, so every returned row is for this one barcode; when an item list is
            // also given, both conditions must hold.
            sql += @" and [Extent2].item_barcode = @itemBarcode";
            // A null barcode is bound as an empty string and so matches only barcodes stored as
            // empty.
            parameters.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));

            // Runs the assembled text with all collected parameters on the repository's database.
            // The cast requires base.Repository to be a DbContext and throws InvalidCastException
            // otherwise.
            var query = EFExtensions.SqlQueryForDatatable(((DbContext)base.Repository).Database, sql, CommandType.Text, parameters.ToArray());
            List<InnerItemInfo> result = new List<InnerItemInfo>();
            // Rows are copied in the order the query returns them, with no de-duplication.
            foreach (DataRow dr in query.Rows)
            {
                var r = new InnerItemInfo();
                // Columns are read by their SQL alias names. Renaming or dropping an alias in the
                // query text makes the matching read throw, because DataRow rejects unknown column
                // names.
                r.item_no = SIConverter.TryStr(dr["item_no"]);
                r.item_name =  SIConverter.TryStr(dr["item_name"]);
                r.item_subno =SIConverter.TryStr(dr["item_subno"]);
                r.item_size= SIConverter.TryStr(dr["item_size"]);
                // This reads the branch-resolved price C4, not the item's own price column.
                r.price= SIConverter.TryDec(dr["C4"]);
                r.item_sup_flag= SIConverter.TryStr(dr["item_sup_flag"]);
                r.item_barcode= SIConverter.TryStr(dr["item_barcode"]);
                r.item_rem= SIConverter.TryStr(dr["item_rem"]);
                r.item_supcust= SIConverter.TryStr(dr["item_supcust"]);
                r.item_clsno= SIConverter.TryStr(dr["item_clsno"]);
                r.item_brand= SIConverter.TryStr(dr["item_brand"]);
                r.unit_no= SIConverter.TryStr(dr["unit_no"]);
                r.valid_days= SIConverter.TryDec(dr["valid_days"]);
                r.pro_code1= SIConverter.TryStr(dr["pro_code1"]);
                r.pro_code2 = SIConverter.TryStr(dr["pro_code2"]);
                r.pro_code3 = SIConverter.TryStr(dr["pro_code3"]);
                r.pro_code4 = SIConverter.TryStr(dr["pro_code4"]);
                r.pro_code5 = SIConverter.TryStr(dr["pro_code5"]);
                r.pro_code6 = SIConverter.TryStr(dr["pro_code6"]);
                r.main_supcust = SIConverter.TryStr(dr["main_supcust"]);
                r.purchase_spec = SIConverter.TryDec(dr["purchase_spec"]);
                r.shipment_spec = SIConverter.TryDec(dr["shipment_spec"]);
                r.purchase_tax = SIConverter.TryDec(dr["purchase_tax"]);
                r.sale_tax = SIConverter.TryDec(dr["sale_tax"]);
                r.combine_sta = SIConverter.TryStr(dr["combine_sta"]);
                r.item_stock = SIConverter.TryStr(dr["item_stock"]);
                r.status = SIConverter.TryStr(dr["status"]);
                r.try_flag = SIConverter.TryStr(dr["try_flag"]);
                r.stock_type = SIConverter.TryStr(dr["stock_type"]);
                r.product_area = SIConverter.TryStr(dr["product_area"]);
                // package_ratio goes through the integer converter, while the spec, tax and
                // valid_days columns above use the decimal one.
                r.package_ratio = SIConverter.TryInt(dr["package_ratio"]);
                // not_sale_days is converted inline. Null or DBNull becomes 0. Any other value is
                // turned into text and parsed by Convert.ToInt16, which throws if the text is not
                // a whole number from -32768 to 32767, so "12.5" fails.
                r.not_sale_days = Convert.ToInt16(dr["not_sale_days"] == null || dr["not_sale_days"] == DBNull.Value ? "0" : dr["not_sale_days"].ToString());
                // Place number and name come from the lowest-status place picked in the query; an
                // item with no place in this stock location gets whatever the converter returns
                // for DBNull.
                r.place_no = SIConverter.TryStr(dr["place_no"]);
                r.place_name = SIConverter.TryStr(dr["place_name"]);
                r.item_picture = SIConverter.TryStr(dr["item_picture"]);
                r.fabric_no = SIConverter.TryStr(dr["fabric_no"]); //面料
                r.lining_no = SIConverter.TryStr(dr["lining_no"]); //里料
                r.color_id = SIConverter.TryStr(dr["color_id"]); //颜色
                // Names come from left-joined lookup tables, so an item with no matching color,
                // size, lining, fabric, brand or class row still appears, with these fields
                // converted from DBNull.
                r.color_name= SIConverter.TryStr(dr["color_name"]);
                r.size_id = SIConverter.TryStr(dr["size_id"]); //尺码
                r.size_name= SIConverter.TryStr(dr["size_name"]);
                r.lining_name= SIConverter.TryStr(dr["lining_name"]);
                r.fabric_name= SIConverter.TryStr(dr["fabric_name"]);
                r.item_brandname = SIConverter.TryStr(dr["item_brandname"]);
                r.item_clsname = SIConverter.TryStr(dr["item_clsname"]);
                result.Add(r);
            }
            // An empty list, never null, when no row passes the filters, including the 1=0 case.
            return result;
        }
        #endregion
    }
}
