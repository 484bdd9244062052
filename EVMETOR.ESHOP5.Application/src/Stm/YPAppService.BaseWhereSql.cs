/*
 * Builds the text of a SQL Server query that lists items, one row per barcode, with names, codes,
 * prices, stock and an optional storage place for a branch. GetItemsByBaseWhereSQL reads the match
 * mode, place requirement and stock filter from the query dictionary. It picks exact or prefix
 * stock joins from the length of stockNo, and adds barcode-level stock only for the inner-return
 * grid pattern. It appends the conditions from GetExtraWhereSQL and GetAuthorizationSQL before the
 * item-code filter. The returned string refers to @branchno and @itemno, which the caller binds
 * when it runs the query.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {

        /// <summary>
        /// 构建按照内退货通知商品查询SQL条件
        /// </summary>
        /// <param name="stockNo">仓库编码,如果传入6位仓库编码时按照营业点过来在店库存查询,如果传入4位营业点编码时按照在店库存查询</param>
        /// <param name="dicQueryParams">查询条件字典,itemNo 商品编码,isItemExactMatch 是否精确匹配,requirePlace 库位要求 , gridPattern 商品表格布局模式，0进货退货调拨，1销售，2盘点, filterItemSubFlag 过滤掉的配货类型,filterNonStock 过滤无库存商品,filterStatus 过滤掉的商品状态</param>
        /// <param name="curOperId">当前营业员</param>
        /// <param name="curBranchNo">当前营业点2位</param>
        /// <param name="gridPattern">方便当前商品列表界面布局,GridPattern 枚举类型,默认Standard为空传入Standard也返回,IM02入库明细GridForStockIn,IM03出库调拨明细GridForStockOut\IM10销售GridForSale,IM18盘点GridForStockCheck</param>
        /// <param name="isReadAll">true 返回所有结果，false 返回有限条结果</param>
        /// <returns></returns>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, string gridPattern, bool isReadAll)
        {

            // An empty pattern is treated as Standard; a null pattern is left as it is and so
            // equals none of the special patterns tested below.
            gridPattern = gridPattern == "" ? GridPattern.Standard.ToString() : gridPattern;//表格模式默认与Standard一样返回Standard字段

            string itemno = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";

            // A missing key means LIKE matching is used in the item-code filter at the end of the
            // query.
            bool isItemExactMatch = dicQueryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(dicQueryParams["isItemExactMatch"]) : false;

            // Any non-empty requirePlace turns on both the st place columns in the select list and
            // the st join further down; the two checks must stay in step, or the selected columns
            // have no source.
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";

            //赋值商品列表显示数据条数
            var picSize = _sysSetSrv.PopPageSizeSet();
            // With isReadAll the TOP limit becomes int.MaxValue, e.g. top(2147483647), which in
            // effect lifts the cap; otherwise the configured popup page size caps the rows.
            if (isReadAll)
            {
                picSize = int.MaxValue;
            }

            StringBuilder sql = new StringBuilder();
            sql.Append(" select top(" + picSize + ")");

            sql.Append(" isnull(ic.item_clsname,'') as item_clsname,isnull(ibr.item_brandname,'') as item_brandname,");

            sql.Append(" ii.item_no,ii.item_name,ii.item_subno,ii.item_size,ii.price as item_price,ii.item_sup_flag,ii.item_rem,ii.item_supcust,ii.item_clsno,ii.item_brand,ii.unit_no,ii.package_ratio,");
            sql.Append(" ii.purchase_spec,ii.shipment_spec,ii.combine_sta,ii.item_stock,ii.status,ii.try_flag,ii.product_area,");
            sql.Append(" ISNULL(s1.code_name,'') AS pro_code1,ISNULL(s2.code_name,'') AS pro_code2,ISNULL(s3.code_name,'') AS pro_code3,ISNULL(s4.code_name,'') AS pro_code4,ISNULL(s5.code_name,'') AS pro_code5,ISNULL(s6.code_name,'') AS pro_code6,");
            sql.Append(" ISNULL(bp.branch_no,'') as branch_no,");
            // A branch price row wins; without one, price is 0 when the branch trade type is '8',
            // else the item's own price. Example: no bp row and trade_type '8' gives 0; no bp row
            // and no matching branch (trade_type null) gives ii.price.
            sql.Append(" ISNULL(bp.price,case bi.trade_type when '8' then 0 else ii.price end) as price,");
            // VIP prices fall back to the item's own values with no trade-type check, unlike
            // price, base_price and sale_price.
            sql.Append(" ISNULL(bp.scheme_price,ii.scheme_price) as scheme_price,ISNULL(bp.vip_price,ii.vip_price) as vip_price,ISNULL(bp.vip_price2,ii.vip_price2) as vip_price2,ISNULL(bp.vip_price3,ii.vip_price3) as vip_price3,ISNULL(bp.vip_price4,ii.vip_price4) as vip_price4,ISNULL(bp.vip_price5,ii.vip_price5) as vip_price5,");
            sql.Append(" ISNULL(bp.base_price1,ii.base_price1) as base_price1,ISNULL(bp.base_price2,ii.base_price2) as base_price2,ISNULL(bp.base_price3,ii.base_price3) as base_price3,ISNULL(bp.base_price4,ii.base_price4) as base_price4,ISNULL(bp.base_price5,ii.base_price5) as base_price5,ISNULL(bp.base_price6,ii.base_price6) as base_price6,ISNULL(bp.base_price7,ii.base_price7) as base_price7,ISNULL(bp.base_price8,ii.base_price8) as base_price8,");
            sql.Append(" ISNULL(bp.base_price,case bi.trade_type when '8' then 0 else ii.base_price end) as base_price,ISNULL(bp.sale_price,case bi.trade_type when '8' then 0 else ii.sale_price end) as sale_price,");
            // 添加条码信息查询
            sql.Append(@" [Extent23].[item_barcode] AS [item_barcode], CASE WHEN ([Extent24].[color_id] IS NULL) THEN [Extent23].[color_id] ELSE [Extent24].[color_name] END AS [color_name], 
            [Extent23] .[size_id] AS [size_id], [Extent23] .[color_id] AS [color_id], 
            CASE WHEN ([Extent25].[size_id] IS NULL) THEN [Extent23].[size_id] ELSE [Extent25].[size_name] END AS [size_name], 
            ii.[item_picture] AS [item_picture], ii.fabric_no,ii.lining_no,
            [Extent19].[fabric_name] AS [fabric_name], 
            [Extent20].[lining_name] AS [lining_name], ");

            //退货通知单内退货查询时，增加商品条码的库存记录
            if (gridPattern == GridPattern.GridForInnerReturn.ToString())
            {
                // Both branches emit a bstock_qty column, so the result has the same columns for
                // every pattern; bis only exists in the query when the inner-return join below is
                // added.
                sql.Append(" bis.stock_qty as bstock_qty,");
            }
            else
            {
                sql.Append(" 0.0 as bstock_qty,");
            }


            //前面需要设置库位（字段必须为place_no,place_name）
            if (!string.IsNullOrEmpty(requirePlace))
            {
                sql.Append(" st.place_no,st.place_name,");
            }
            else
            {
                // Empty place columns keep the column list fixed when the place join is not added.
                sql.Append(" '' as place_no,'' as place_name,");
            }
            // Items with no stock row get 0 here; the filterNonStock test below works on the raw
            // bs.stock_qty instead.
            sql.Append(" ISNULL(bs.stock_qty,0) as stock_qty,");
            sql.Append(" ii.purchase_tax,tax=ii.purchase_tax,ii.sale_tax, ");
            sql.Append(" ISNULL(bp.sale_flag,ii.sale_flag) as sale_flag,");
            // The same average cost is exposed under two names, avg_cost and cost_price.
            sql.Append(" ii.valid_days,ii.main_supcust,ISNULL(bs.avg_cost,0) as avg_cost,cost_price=ISNULL(bs.avg_cost,0),");
            sql.Append(" sup.sup_name,");
            sql.Append(" ii.not_sale_days,ii.stock_type"); //商品基础信息表字段
            sql.Append(" from t_bd_item_info ii");
            sql.Append(" left join t_bd_item_cls ic on ic.item_clsno = ii.item_clsno");
            sql.Append(" left join t_bd_item_brand ibr on ibr.item_brand = ii.item_brand");
            sql.Append(" left join t_bd_supcust_info sup on sup.supcust_no = ii.main_supcust");




            sql.Append(@" LEFT OUTER JOIN t_bd_fabric_code AS [Extent19] ON ii.[fabric_no] = [Extent19].[fabric_id] ");
            sql.Append(" LEFT OUTER JOIN t_bd_lining_code AS [Extent20] ON ii.[lining_no] = [Extent20].[lining_id] ");
            // Inner join: items with no barcode row drop out, and an item with several barcodes
            // (e.g. per color and size) yields one row per barcode, each counted against the TOP
            // limit.
            sql.Append(@" INNER JOIN t_bd_item_barcode AS [Extent23] ON ii.item_no = [Extent23].[item_no] ");
            // Color and size names fall back to the raw ids through the CASE expressions in the
            // select list when no code row matches.
            sql.Append(@" LEFT OUTER JOIN t_bd_color_code AS [Extent24] ON [Extent23].[color_id] = [Extent24].[color_id] ");
            sql.Append(@" LEFT OUTER JOIN t_bd_size_code AS [Extent25] ON [Extent23].[size_id] = [Extent25].[size_id] ");


            //商品类别编码处理
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S1') S1 ON ii.pro_code1 = S1.code_id ");
            // Each of the six pro_code columns is resolved through t_bd_base_code rows of the
            // matching type S1 to S6; an unmatched code shows as '' through ISNULL in the select
            // list.
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S2') S2 ON ii.pro_code2 = S2.code_id ");
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S3') S3 ON ii.pro_code3 = S3.code_id ");
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S4') S4 ON ii.pro_code4 = S4.code_id ");
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S5') S5 ON ii.pro_code5 = S5.code_id ");
            sql.Append(@" LEFT JOIN (SELECT * FROM t_bd_base_code WHERE type_no='S6') S6 ON ii.pro_code6 = S6.code_id ");



            // Only the first four characters of @branchno are used for the branch price, so a
            // six-character stock code and its four-character branch share one price row.
            sql.Append(" left join t_pc_branch_price bp on bp.item_no = ii.item_no and bp.branch_no = left(@branchno,4)");
            // stockNo's length picks the stock scope, but the SQL filters on @branchno, so the
            // caller must bind the same kind of code: six characters match one stock location
            // exactly, four characters match every location starting with them. A null stockNo
            // throws here.
            if (stockNo.Length == 6)
            {
                // Stock rows are summed per item, while avg_cost is a plain mean of the rows'
                // costs, e.g. rows costing 10 and 20 give 15 whatever their quantities.
                sql.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where ibs.branch_no = @branchno group by item_no) bs on bs.item_no = ii.item_no");

                //退货通知单内退货查询时，增加商品条码的库存记录
                if (gridPattern == GridPattern.GridForInnerReturn.ToString())
                {
                    //查询商品条码库存表
                    sql.Append(@" LEFT OUTER JOIN ( SELECT item_no,item_barcode,stock_qty=SUM(ISNULL(stock_qty,0)) FROM t_im_barcode_stock ibs WHERE ibs.branch_no=@branchno GROUP BY item_no,item_barcode) bis
                      on bis.item_barcode=[Extent23].item_barcode AND bis.item_no=[Extent23].item_no");

                }
            }
            else
            {
                // Prefix form: left(branch_no,4) = @branchno only matches when @branchno holds
                // four characters; the barcode-stock join below uses the same prefix rule.
                sql.Append(" left join (select item_no,sum(stock_qty) as stock_qty,avg(avg_cost) as avg_cost from t_im_branch_stock ibs where left(ibs.branch_no,4) = @branchno group by item_no) bs on bs.item_no = ii.item_no");

                //退货通知单内退货查询时，增加商品条码的库存记录
                if (gridPattern == GridPattern.GridForInnerReturn.ToString())
                {
                    //查询商品条码库存表
                    sql.Append(@" LEFT OUTER JOIN ( SELECT item_no,item_barcode,stock_qty=SUM(ISNULL(stock_qty,0)) FROM t_im_barcode_stock bcs WHERE left(bcs.branch_no,4)=@branchno GROUP BY item_no,item_barcode) bis
                      on bis.item_barcode=[Extent23].item_barcode AND bis.item_no=[Extent23].item_no");
                }
            }
            // The derived table has at most one row and joins on 1 = 1, so every item row gets the
            // same trade_type; when no branch matches, trade_type is null and the CASE expressions
            // fall through to the item prices.
            sql.Append(" left outer join (SELECT top(1) trade_type FROM t_bd_branch_info WHERE substring(branch_no,1,4) = left(@branchno,4)) AS bi on 1 = 1");
            if (!string.IsNullOrEmpty(requirePlace))
            {
                // For each item with a stock target at @branchno this picks one place: CROSS APPLY
                // takes TOP (1) ordered by place status ascending, so the lowest status wins when
                // an item has several places. The null-safe comparisons let a null @branchno match
                // targets with a null branch; items without a target get null place columns.
                sql.Append(@" LEFT OUTER JOIN  (SELECT [Limit1].[item_no] AS [item_no3], [Limit1].[place_no] AS [place_no], [Limit1].[place_name] AS [place_name]");
                sql.Append(@"     FROM   (SELECT ");
                sql.Append(@"     [Distinct1].[item_no] AS [item_no]");
                sql.Append(@"     FROM ( SELECT DISTINCT ");
                sql.Append(@"     [Extent6].[item_no] AS [item_no]");
                sql.Append(@"     FROM  [dbo].[t_im_stock_target] AS [Extent6]");
                sql.Append(@"     INNER JOIN [dbo].[t_bd_item_place] AS [Extent7] ON [Extent6].[place_no] = [Extent7].[place_no]");
                sql.Append(@"     WHERE (([Extent6].[branch_no] = @branchno) AND ( NOT ([Extent6].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent6].[branch_no] IS NULL) AND (@branchno IS NULL))");
                sql.Append(@"     )  AS [Distinct1] ) AS [Project3]");
                sql.Append(@"     CROSS APPLY  (SELECT TOP (1) [Project4].[item_no] AS [item_no], [Project4].[place_no] AS [place_no], [Project4].[place_name] AS [place_name]");
                sql.Append(@"     FROM ( SELECT ");
                sql.Append(@"     [Extent8].[item_no] AS [item_no], ");
                sql.Append(@"     [Extent9].[place_no] AS [place_no], ");
                sql.Append(@"     [Extent9].[place_name] AS [place_name],");
                sql.Append(@"     [Extent9].[status] AS [status]");
                sql.Append(@"     FROM  [dbo].[t_im_stock_target] AS [Extent8]");
                sql.Append(@"     INNER JOIN [dbo].[t_bd_item_place] AS [Extent9] ON [Extent8].[place_no] = [Extent9].[place_no]");
                sql.Append(@"     WHERE ((([Extent8].[branch_no] = @branchno) AND ( NOT ([Extent8].[branch_no] IS NULL OR @branchno IS NULL))) OR (([Extent8].[branch_no] IS NULL) AND (@branchno IS NULL))) AND ([Project3].[item_no] = [Extent8].[item_no])");
                sql.Append(@"     )  AS [Project4]");
                sql.Append(@"     ORDER BY [Project4].[status] ASC ) AS [Limit1] ) AS st ON ii.[item_no] = st.[item_no3]");
            }
            // where 1 = 1 lets every later condition begin with " and" whatever is appended.
            sql.Append(" where 1 = 1 ");

            //如果传入库存为空的商品不查询
            bool isNonStock = dicQueryParams.ContainsKey("filterNonStock") && !string.IsNullOrWhiteSpace(dicQueryParams["filterNonStock"].ToString()) && SIConverter.TryBool(dicQueryParams["filterNonStock"]);//转换失败为False

            // isNonStock is true only when filterNonStock is present, not blank and converts to
            // true. The test bs.stock_qty <> 0 also drops items with no stock row, since null <> 0
            // is not true, while negative stock passes.
            if (isNonStock)
            {
                sql.Append(" and bs.stock_qty <> 0");
            }

            // The overridable filters come first, then the operator's authorization condition,
            // both appended as raw SQL text.
            sql.Append(GetExtraWhereSQL(dicQueryParams));
            sql.Append(GetAuthorizationSQL(curOperId));
            if (isItemExactMatch)
            {
                // Exact mode compares @itemno with six columns, including the barcode; a match on
                // any one keeps the row.
                sql.Append(" and (ii.item_no = @itemno or ii.item_subno = @itemno or ii.item_supcust = @itemno or ii.item_rem = @itemno or ii.item_name = @itemno  or [Extent23].item_barcode=@itemno  )");
            }
            else
            {
                // Wildcards come only from the @itemno value the caller binds; a value with no
                // wildcard characters selects the same rows as the exact comparison.
                sql.Append(" and (ii.item_no like @itemno or ii.item_subno like @itemno or ii.item_supcust like @itemno or ii.item_rem like @itemno or ii.item_name like @itemno or [Extent23].item_barcode like @itemno )");
            }

            return sql.ToString();

        }

        /// <summary>
        /// 额外的商品查询SQL条件
        /// </summary>
        /// <param name="dicQueryParams">查询条件字典</param>
        /// <returns></returns>
        public virtual string GetExtraWhereSQL(Dictionary<string, object> dicQueryParams)
        {
            // The dictionary is not read here, so the filter is the same for every call. It tests
            // the item's own ii.sale_flag, not the branch value reported as sale_flag. An
            // override's text is appended after other conditions, so it must begin with " and".
            string extraWhereSQL = " and ii.sale_flag <> '1' and ii.sale_flag <> '2'";//默认把停用的商品过滤掉
            return extraWhereSQL;
        }

    }
}
