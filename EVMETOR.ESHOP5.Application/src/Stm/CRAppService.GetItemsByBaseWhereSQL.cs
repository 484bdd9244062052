/*
 * Builds the SQL Server text for an item lookup that returns each item's catalogue fields, branch
 * prices, fabric and lining names, optional barcode, colour and size detail, stock quantity and
 * average cost, and optionally a storage place. The grid pattern selects one of three query
 * shapes, and the page-size setting and the PXGetItemExactQuery setting are read on every call.
 * Extra filter and authorization fragments come from GetExtraWhereSQL and GetAuthorizationSQL. The
 * text refers to @branchno and @itemno, which the caller must bind when it runs the query.
 */
using Evmetor.Payments;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Text;
using System.Transactions;
using System.Web.Hosting;
using Gma.QrCodeNet.Encoding;
using JALVINO.Mall.Service;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region 扩展

        /// <summary>
        /// Returns only SQL text and runs nothing. UniformSpec gives a row per joined barcode, with
        /// barcode-level stock and TOP on the outer select. BaseProduct gives a row per item and
        /// has no barcode joins. Any other pattern, "Standard" by default, pages items in a derived
        /// table and then expands them to barcode rows.
        /// </summary>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern = "", bool isReadAll = false)
        {
            // Only an empty string becomes "Standard". A null pattern compares unequal to both
            // pattern names, so it follows the Standard path anyway.
            gridPattern = gridPattern == "" ? "Standard" : gridPattern;

            //sql args
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            // A missing key means fuzzy (LIKE) matching.
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : Convert.ToBoolean(false);
            // Only the value "1" turns this on. When on, exact matching checks only item_no and
            // item_subno (plus barcode outside BaseProduct) instead of also item_supcust, item_rem
            // and item_name.
            bool isPXGetItemExactQuery = _sysSetSrv.GetSystemValByVarId("PXGetItemExactQuery", "0") == "1" ? true : false;
            // Only emptiness is tested, so any non-empty value adds the place columns here and the
            // place join further down.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            // The number is concatenated straight into a TOP(...) clause. With isReadAll,
            // TOP(2147483647) effectively removes the limit.
            int pageSize = _sysSetSrv.PopPageSizeSet();
            //如果读取全部
            if (isReadAll) { pageSize = int.MaxValue; }

            StringBuilder sqlBuilder = new StringBuilder();

            // UniformSpec has no derived table, so its limit goes on the outer select. Other
            // patterns put TOP inside the derived table.
            if (gridPattern != GridPattern.UniformSpec.ToString())
            {
                sqlBuilder.Append(" select ");
            }
            else
            {
                // Here the limit counts final barcode rows rather than items.
                sqlBuilder.Append(" select top(" + pageSize + ")");
            }
            sqlBuilder.Append(" isnull(ic.item_clsname,'') as item_clsname,isnull(ibr.item_brandname,'') as item_brandname,");
            sqlBuilder.Append(" ii.item_no,ii.item_name,ii.item_subno,ii.item_size,ii.price as item_price,ii.item_sup_flag,ii.item_rem,ii.item_supcust,ii.item_clsno,ii.item_brand,ii.unit_no,ii.package_ratio,");
            sqlBuilder.Append(" ii.purchase_spec,ii.shipment_spec,ii.combine_sta,ii.item_stock,ii.status,ii.try_flag,ii.product_area,");
            sqlBuilder.Append(" ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,");

            sqlBuilder.Append(" ISNULL(bp.branch_no,'') as branch_no,");
            // Prefers the branch price row. Without one, a branch whose trade_type is '8' gets 0,
            // and any other trade type gets the item price. For example, with no bp row,
            // trade_type '8' yields 0, while trade_type '1' with ii.price 12.5 yields 12.5.
            sqlBuilder.Append(" ISNULL(bp.price,case bi.trade_type when '8' then 0 else ii.price end) as price,");
            // These price fallbacks ignore trade_type and always fall back to the item-level
            // value.
            sqlBuilder.Append(" ISNULL(bp.scheme_price,ii.scheme_price) as scheme_price,ISNULL(bp.vip_price,ii.vip_price) as vip_price,ISNULL(bp.vip_price2,ii.vip_price2) as vip_price2,ISNULL(bp.vip_price3,ii.vip_price3) as vip_price3,ISNULL(bp.vip_price4,ii.vip_price4) as vip_price4,ISNULL(bp.vip_price5,ii.vip_price5) as vip_price5,");
            sqlBuilder.Append(" ISNULL(bp.base_price1,ii.base_price1) as base_price1,ISNULL(bp.base_price2,ii.base_price2) as base_price2,ISNULL(bp.base_price3,ii.base_price3) as base_price3,ISNULL(bp.base_price4,ii.base_price4) as base_price4,ISNULL(bp.base_price5,ii.base_price5) as base_price5,ISNULL(bp.base_price6,ii.base_price6) as base_price6,ISNULL(bp.base_price7,ii.base_price7) as base_price7,ISNULL(bp.base_price8,ii.base_price8) as base_price8,");
            sqlBuilder.Append(" ISNULL(bp.base_price,case bi.trade_type when '8' then 0 else ii.base_price end) as base_price,ISNULL(bp.sale_price,case bi.trade_type when '8' then 0 else ii.sale_price end) as sale_price,");
            // Extent23 to Extent25 are joined only under the same condition further down, so both
            // tests must stay in step or the SQL references unknown aliases.
            if (gridPattern != GridPattern.BaseProduct.ToString())
            {
                // Colour and size names fall back to the raw ids when no code row matches, and
                // sort_no falls back to 0.
                sqlBuilder.Append(@" [Extent23].[item_barcode] AS [item_barcode], CASE WHEN ([Extent24].[color_id] IS NULL) THEN [Extent23].[color_id] ELSE [Extent24].[color_name] END AS [color_name], 
            [Extent23] .[size_id] AS [size_id], [Extent23] .[color_id] AS [color_id], isnull(Extent25.sort_no,0) as sort_no,
            CASE WHEN ([Extent25].[size_id] IS NULL) THEN [Extent23].[size_id] ELSE [Extent25].[size_name] END AS [size_name], ");

            }
            sqlBuilder.Append(@" ii.[item_picture] AS [item_picture], ii.fabric_no,ii.lining_no,
            [Extent19].[fabric_name] AS [fabric_name], 
            [Extent20].[lining_name] AS [lining_name], ");
            // bis exists only in the UniformSpec query. Other patterns emit a constant so every
            // pattern returns the same column set.
            if (gridPattern == GridPattern.UniformSpec.ToString())
            {
                sqlBuilder.Append(" bis.stock_qty as bstock_qty,");
            }
            else
            {
                sqlBuilder.Append(" 0.0 as bstock_qty,");
            }
            // The st alias is joined only under the same requirePlace test. Otherwise empty
            // strings keep the columns present.
            if (!string.IsNullOrEmpty(requirePlace))
            {
                sqlBuilder.Append(" st.place_no,st.place_name,");
            }
            else
            {
                sqlBuilder.Append(" '' as place_no,'' as place_name,");
            }
            // Zero when the branch has no stock row for the item.
            sqlBuilder.Append(" ISNULL(bs.stock_qty,0) as stock_qty,");
            // tax repeats purchase_tax under a second name, as cost_price repeats avg_cost below.
            sqlBuilder.Append(" ii.purchase_tax,tax=ii.purchase_tax,ii.sale_tax, ");
            sqlBuilder.Append(" ISNULL(bp.sale_flag,ii.sale_flag) as sale_flag,");
            sqlBuilder.Append(" ii.valid_days,ii.main_supcust,ISNULL(bs.avg_cost,0) as avg_cost,cost_price=ISNULL(bs.avg_cost,0),");
            sqlBuilder.Append(" sup.sup_name,");
            sqlBuilder.Append(" ii.not_sale_days,ii.stock_type");



            if (gridPattern != GridPattern.UniformSpec.ToString())
            {
                // The derived table keeps only items with at least one barcode row. It applies the
                // filters before TOP, so paging counts matching items rather than barcode rows.
                sqlBuilder.Append(@" FROM   ( SELECT TOP (" + pageSize + @")
                                                ii.*
                                        FROM      t_bd_item_info ii
                                                LEFT JOIN t_pc_branch_price bp ON bp.item_no = ii.item_no
                                                                                    AND bp.branch_no = left(@branchno,4)
                                        WHERE     1 = 1 AND ii.item_no IN ( SELECT  item_no
                                                    FROM    t_bd_item_barcode )");

                // Both fragments are spliced into the inner WHERE, so they act before the page
                // limit is taken.
                sqlBuilder.Append(GetExtraWhereSQL(dicQueryParams));
                sqlBuilder.Append(GetAuthorizationSQL(curOperId));
                // BaseProduct matches item fields only. The other pattern also accepts an item
                // when one of its barcodes matches.
                if (gridPattern == GridPattern.BaseProduct.ToString())
                {
                    if (isItemExactMatch)
                    {
                        if (isPXGetItemExactQuery)
                        {
                            sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno)");
                        }
                        else
                        {
                            sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno)");
                        }
                    }
                    else
                    {
                        // No wildcards are added here. A partial match depends on the caller
                        // putting % into @itemno.
                        sqlBuilder.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno)");
                    }
                }
                else
                {
                    if (isItemExactMatch)
                    {
                        if (isPXGetItemExactQuery)
                        {
                            // The barcode test strips % from @itemno, so "%123%" compares barcodes
                            // with "123" while item_no is still compared with "%123%".
                            sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode=replace(@itemno,'%','') ) )");
                        }
                        else
                        {
                            sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno  or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode=replace(@itemno,'%','') ) )");
                        }
                    }
                    else
                    {
                        sqlBuilder.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode like @itemno)  )");
                    }
                }
                sqlBuilder.Append(" and 100=100 ");
                // Aliasing the derived table as ii lets the shared joins below use the same names
                // as the UniformSpec path's base table.
                sqlBuilder.Append(" ) ii");
            }
            else
            {
                // UniformSpec reads the item table unpaged here, and its filters go into the outer
                // WHERE further down.
                sqlBuilder.Append(" from t_bd_item_info ii");
            }
            sqlBuilder.Append(" left join t_bd_item_cls ic on ic.item_clsno = ii.item_clsno");
            sqlBuilder.Append(" left join t_bd_item_brand ibr on ibr.item_brand = ii.item_brand");
            sqlBuilder.Append(" left join t_bd_supcust_info sup on sup.supcust_no = ii.main_supcust");
            sqlBuilder.Append(" LEFT OUTER JOIN t_bd_fabric_code AS [Extent19] ON ii.[fabric_no] = [Extent19].[fabric_id] ");
            sqlBuilder.Append(" LEFT OUTER JOIN t_bd_lining_code AS [Extent20] ON ii.[lining_no] = [Extent20].[lining_id] ");
            if (gridPattern != GridPattern.BaseProduct.ToString())
            {
                // As an inner join, this drops items without a barcode row and yields one row per
                // barcode.
                sqlBuilder.Append(" INNER JOIN t_bd_item_barcode AS [Extent23] ON ii.item_no = [Extent23].[item_no] ");
                sqlBuilder.Append(" LEFT OUTER JOIN t_bd_color_code AS [Extent24] ON [Extent23].[color_id] = [Extent24].[color_id] ");
                sqlBuilder.Append(" LEFT OUTER JOIN t_bd_size_code AS [Extent25] ON [Extent23].[size_id] = [Extent25].[size_id] ");
            }
            // Each join first restricts t_bd_base_code to one type, so equal code_id values in
            // different types cannot collide.
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON ii.pro_code1 = S1.code_id ");
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON ii.pro_code2 = S2.code_id ");
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON ii.pro_code3 = S3.code_id ");
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON ii.pro_code4 = S4.code_id ");
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON ii.pro_code5 = S5.code_id ");
            sqlBuilder.Append(" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON ii.pro_code6 = S6.code_id ");
            // Branch prices match on the first four characters of @branchno, so "000101" looks up
            // prices for "0001".
            sqlBuilder.Append(" left join t_pc_branch_price bp on bp.item_no = ii.item_no and bp.branch_no = left(@branchno,4)");
            // The branch scope is chosen by stockNo's length while the SQL compares @branchno.
            // With length 6, stock is summed for that exact branch. Otherwise it is summed for
            // every branch whose first four characters equal the whole @branchno.
            if (stockNo.Length == 6)
            {
                // Quantities are summed per item, and avg_cost is the plain mean of the matching
                // rows' costs.
                sqlBuilder.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where ibs.branch_no = @branchno group by item_no) bs on bs.item_no = ii.item_no");
                if (gridPattern == GridPattern.UniformSpec.ToString())
                {
                    // Barcode stock is joined per item and barcode pair, which matches the
                    // per-barcode rows UniformSpec produces.
                    sqlBuilder.Append(@" LEFT OUTER JOIN ( SELECT item_no,item_barcode,stock_qty=SUM(ISNULL(stock_qty,0)) FROM t_im_barcode_stock ibs WHERE ibs.branch_no=@branchno GROUP BY item_no,item_barcode) bis
                      on bis.item_barcode=[Extent23].item_barcode AND bis.item_no=[Extent23].item_no");
                }
            }
            else
            {
                sqlBuilder.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where left(ibs.branch_no,4) = @branchno group by item_no) bs on bs.item_no = ii.item_no");
                if (gridPattern == GridPattern.UniformSpec.ToString())
                {
                    sqlBuilder.Append(@" LEFT OUTER JOIN ( SELECT item_no,item_barcode,stock_qty=SUM(ISNULL(stock_qty,0)) FROM t_im_barcode_stock bcs WHERE left(bcs.branch_no,4)=@branchno GROUP BY item_no,item_barcode) bis
                      on bis.item_barcode=[Extent23].item_barcode AND bis.item_no=[Extent23].item_no");
                }
            }
            // Joined on 1 = 1, so a single trade_type applies to every row. With no matching
            // branch row, trade_type is null and the price CASEs fall to the item prices.
            sqlBuilder.Append(" left outer join (SELECT top(1) trade_type FROM t_bd_branch_info WHERE substring(branch_no,1,4) = left(@branchno,4)) AS bi on 1 = 1");
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // Finds the distinct items that have a stock target at the branch, then CROSS
                // APPLY picks one place per item.
                sqlBuilder.Append(" LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no3], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]");
                sqlBuilder.Append("     FROM   (SELECT ");
                sqlBuilder.Append("     [Distinct1].[item_no] AS [item_no]");
                sqlBuilder.Append("     FROM ( SELECT DISTINCT ");
                sqlBuilder.Append("     [Extent6].[item_no] AS [item_no]");
                sqlBuilder.Append("     FROM  [dbo].[t_im_stock_target] AS [Extent6]");
                sqlBuilder.Append("     INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]");
                // The branch comparison is written so that a null @branchno matches rows whose
                // branch_no is null.
                sqlBuilder.Append("     WHERE (([Extent6].[branch_no] = @branchno) AND ( NOT ([Extent6].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@branchno IS NULL))");
                sqlBuilder.Append("     )  AS [Distinct1] ) AS [Project3]");
                sqlBuilder.Append("     CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]");
                sqlBuilder.Append("     FROM ( SELECT ");
                sqlBuilder.Append("     [Extent8].[item_no] AS [item_no], ");
                sqlBuilder.Append("     [Extent9].[place_no] AS [place_no], ");
                sqlBuilder.Append("     [Extent9].[place_name] AS [place_name],");
                sqlBuilder.Append("     [Extent9].[status] AS [status]");
                sqlBuilder.Append("     FROM  [dbo].[t_im_stock_target] AS [Extent8]");
                sqlBuilder.Append("     INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]");
                sqlBuilder.Append("     WHERE ((([Extent8].[branch_no] = @branchno) AND ( NOT ([Extent8].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@branchno IS NULL))) AND ([Project3].[item_no] = [Extent8].[item_no])");
                sqlBuilder.Append("     )  AS [Project4]");
                // Ordering by status ascending makes the place with the lowest status win.
                sqlBuilder.Append("     ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS st ON ii.[item_no] = st.[item_no3]");
            }
            // The always-true condition lets every later filter begin with " and".
            sqlBuilder.Append(" where 1 = 1 ");
            // The flag applies only when the key exists, its text is not blank and it converts to
            // true.
            if (dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]))
            {
                // Rows with no stock row also drop out, because a null stock_qty never satisfies
                // <> 0.
                sqlBuilder.Append(" and bs.stock_qty <> 0");
            }

            // Without a derived table, UniformSpec applies all filters here.
            if (gridPattern == GridPattern.UniformSpec.ToString())
            {
                sqlBuilder.Append(GetExtraWhereSQL(dicQueryParams));
                sqlBuilder.Append(GetAuthorizationSQL(curOperId));
                if (isItemExactMatch)
                {
                    if (isPXGetItemExactQuery)
                    {
                        // A barcode hit keeps only that barcode's row, while an item_no or
                        // item_subno hit keeps every barcode row of the item.
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or [Extent23].item_barcode=@itemno)");
                    }
                    else
                    {
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno  or [Extent23].item_barcode=@itemno  )");
                    }
                }
                else
                {
                    sqlBuilder.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno or [Extent23].item_barcode like @itemno )");
                }
            }
            else if (gridPattern == GridPattern.BaseProduct.ToString())
            {
                // BaseProduct repeats the same item filter the derived table already applied.
                if (isItemExactMatch)
                {
                    if (isPXGetItemExactQuery)
                    {
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno )");
                    }
                    else
                    {
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno)");
                    }
                }
                else
                {
                    sqlBuilder.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno)");
                }
            }
            else
            {
                // Standard repeats the inner filter at item level, so every barcode row of a
                // matching item stays.
                if (isItemExactMatch)
                {
                    if (isPXGetItemExactQuery)
                    {
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode=replace(@itemno,'%','') ) )");
                    }
                    else
                    {
                        sqlBuilder.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno  or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode=replace(@itemno,'%','') ) )");
                    }
                }
                else
                {
                    sqlBuilder.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno or ii.item_no in (SELECT DISTINCT item_no  FROM t_bd_item_barcode WHERE item_barcode like @itemno)  )");
                }
            }
            // The caller must bind @branchno and @itemno before running this text.
            return sqlBuilder.ToString();
        }

        #endregion
    }
}
