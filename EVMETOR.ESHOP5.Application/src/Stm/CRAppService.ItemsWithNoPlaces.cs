/*
 * Gathers item data for an inventory sheet service and serves price and stock lookups for its
 * items. The main path is a raw SQL query that finds items for a stock location by number,
 * sub-number, supplier code, remark or barcode. It joins branch price and stock rows, and it can
 * be narrowed by the operator's brand and class data rights. Helper methods do the following: pick
 * the first item matching a code across those same columns, overwrite sale and cost prices from
 * the price service, quote lists into SQL text, and build a prefix-match filter expression.
 * Reference price info is loaded and then has its sale and wholesale prices zeroed when the
 * operator lacks the matching price right.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Bas.Contract;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Resources;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 盘点录入单 业务服务
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// 查询补齐货品的价格信息
        /// </summary>
        /// <param name="items"></param>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        public void CompletePriceInfo(List<InnerItemInfo> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {

            // Each price lookup is called once with the full list of numbers, and the rows are
            // then matched back to items in memory. A null items list throws here.
            List<string> lstItemNo = items.Select(p => p.item_no).ToList();
            // The stock number is passed straight through as the branch number for both price
            // lookups.
            string branchNo = stockNo;

            //查询门店售价信息
            List<PriceDTO> priceLst = _priceSrv.GetItemPriceBase(lstItemNo, branchNo, "2");
            //查询货品进价信息
            List<PriceDTO> inPrice = _priceSrv.GetAvgCost(lstItemNo, branchNo);
            // An item that either lookup returned no row for keeps that price.
            items.ForEach(p =>
            {
                // If a lookup returns several rows for one item number, the first row wins. Each
                // item scans both result lists, so cost grows with items times rows.
                var priceRow = priceLst.FirstOrDefault(s => s.item_no == p.item_no);
                if (priceRow != null)
                {
                    p.sale_price = priceRow.price;
                }
                var inPriceRow = inPrice.FirstOrDefault(s => s.item_no == p.item_no);
                if (inPriceRow != null)
                {
                    p.cost_price = inPriceRow.price;
                }
            });



        }

        /// <summary>
        /// 创建导入数据查询条件表达式
        /// </summary>
        /// <param name="dicQueryParams">查询条件</param>
        /// <returns>表达式列表</returns>
        protected List<Expression<Func<InnerItemInfo, bool>>> CreateImportDataWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            //基础查询参数
            List<Expression<Func<InnerItemInfo, bool>>> dicExpr = CreateBaseWhereExpr(dicQueryParams, true);

            return dicExpr;
        }

        /// <summary>
        /// 获取首个里面
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="items"></param>
        /// <returns></returns>
        protected InnerItemInfo GetFirstItem(string itemNo, List<InnerItemInfo> items)
        {
            // Columns are tried in a fixed priority across the whole list, and both sides are
            // trimmed. For example, with code "A1 ", an item whose item_no is "A1" wins over any
            // earlier item whose sub-number or barcode is "A1". The barcode column is checked only
            // when no item matches on the four earlier columns.
            var firstInfo = items.FirstOrDefault(p => p.item_no != null && p.item_no.Trim() == itemNo.Trim());
            if (firstInfo != null)
            {
                return firstInfo;
            }
            firstInfo = items.FirstOrDefault(p => p.item_subno != null && p.item_subno.Trim() == itemNo.Trim());
            if (firstInfo != null)
            {
                return firstInfo;
            }
            firstInfo = items.FirstOrDefault(p => p.item_supcust != null && p.item_supcust.Trim() == itemNo.Trim());
            if (firstInfo != null)
            {
                return firstInfo;
            }
            firstInfo = items.FirstOrDefault(p => p.item_rem != null && p.item_rem.Trim() == itemNo.Trim());
            if (firstInfo != null)
            {
                return firstInfo;
            }
            firstInfo = items.FirstOrDefault(p => p.item_barcode != null && p.item_barcode.Trim() == itemNo.Trim());
            if (firstInfo != null)
            {
                return firstInfo;
            }
            // Also reached when items is empty. Callers must handle null.
            return null;
        }

        /// <summary>
        /// Returns items for a stock location whose barcode row equals itemBarcode, optionally
        /// limited to the given codes. Every filter is appended to the SQL text after the fixed
        /// query, so each one narrows the result with AND.
        /// </summary>
        protected List<InnerItemInfo> GetItemsWithNoPlacesForPublic(string stockNo, string curOperId, List<string> lstItemNo, string itemBarcode)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();
            // A null stock number is sent as an empty string, so the branch price and stock joins
            // find no rows rather than failing.
            sqlParams.Add(new SqlParameter("@stockNo", stockNo ?? string.Empty));
            // The branch price join uses only the first four characters of @stockNo, while the
            // stock join uses the whole value. For example, "000101" looks up branch price rows
            // for "0001" but stock rows for "000101". The barcode table is left-joined, so an item
            // yields one row per barcode. The trailing "where 1=1" lets every later filter start
            // with " and". When a branch price row exists but its price is null, column C9 becomes
            // zero for a branch whose trade_type is '8' and the item's own price otherwise.
            string sql = @"SELECT 
    1 AS [C1], 
    [Extent1].[item_no] AS [item_no], 
    [Extent1].[item_name] AS [item_name], 
    [Extent1].[item_subno] AS [item_subno], 
    [Extent1].[item_size] AS [item_size], 
    [Extent1].[price] AS [price], 
    [Extent3].[item_barcode] AS [item_barcode], 
    [Extent1].[item_rem] AS [item_rem], 
    [Extent1].[item_supcust] AS [item_supcust], 
    [Extent1].[item_clsno] AS [item_clsno], 
    [Extent1].[item_brand] AS [item_brand], 
    [Extent2].[item_brandname] AS [item_brandname], 
    [Extent1].[unit_no] AS [unit_no], 
    [Extent1].[valid_days] AS [valid_days], 
    CASE WHEN (([Extent7].[type_no] IS NULL) AND ([Extent7].[code_id] IS NULL)) THEN N'' ELSE [Extent7].[code_name] END AS [C2], 
    CASE WHEN (([Extent8].[type_no] IS NULL) AND ([Extent8].[code_id] IS NULL)) THEN N'' ELSE [Extent8].[code_name] END AS [C3], 
    CASE WHEN (([Extent9].[type_no] IS NULL) AND ([Extent9].[code_id] IS NULL)) THEN N'' ELSE [Extent9].[code_name] END AS [C4], 
    CASE WHEN (([Extent10].[type_no] IS NULL) AND ([Extent10].[code_id] IS NULL)) THEN N'' ELSE [Extent10].[code_name] END AS [C5], 
    CASE WHEN (([Extent11].[type_no] IS NULL) AND ([Extent11].[code_id] IS NULL)) THEN N'' ELSE [Extent11].[code_name] END AS [C6], 
    CASE WHEN (([Extent12].[type_no] IS NULL) AND ([Extent12].[code_id] IS NULL)) THEN N'' ELSE [Extent12].[code_name] END AS [C7], 
    [Extent1].[main_supcust] AS [main_supcust], 
    [Extent1].[purchase_spec] AS [purchase_spec], 
    [Extent1].[shipment_spec] AS [shipment_spec], 
    [Extent1].[purchase_tax] AS [purchase_tax], 
    [Extent1].[sale_tax] AS [sale_tax], 
    [Extent1].[combine_sta] AS [combine_sta], 
    [Extent1].[item_stock] AS [item_stock], 
    [Extent1].[status] AS [status], 
    [Extent1].[stock_type] AS [stock_type], 
    [Extent1].[product_area] AS [product_area], 
    [Extent1].[try_flag] AS [try_flag], 
    [Extent4].[branch_no] AS [branch_no], 
    CASE WHEN ([Extent4].[sale_flag] IS NULL) THEN [Extent1].[sale_flag] ELSE [Extent4].[sale_flag] END AS [C8], 
    CASE WHEN ([Extent4].[price] IS NULL) THEN CASE WHEN ((N'8' = [Extent6].[trade_type]) AND ([Extent6].[trade_type] IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE [Extent1].[price] END ELSE [Extent4].[price] END AS [C9], 
    CASE WHEN ([Extent4].[base_price] IS NULL) THEN [Extent1].[base_price] ELSE [Extent4].[base_price] END AS [C10], 
    CASE WHEN ([Extent4].[sale_price] IS NULL) THEN [Extent1].[sale_price] ELSE [Extent4].[sale_price] END AS [C11], 
    CASE WHEN ([Extent4].[vip_price] IS NULL) THEN [Extent1].[vip_price] ELSE [Extent4].[vip_price] END AS [C12], 
    CASE WHEN ([Extent4].[scheme_price] IS NULL) THEN [Extent1].[scheme_price] ELSE [Extent4].[scheme_price] END AS [C13], 
    CASE WHEN ([Extent4].[vip_price2] IS NULL) THEN [Extent1].[vip_price2] ELSE [Extent4].[vip_price2] END AS [C14], 
    CASE WHEN ([Extent4].[vip_price3] IS NULL) THEN [Extent1].[vip_price3] ELSE [Extent4].[vip_price3] END AS [C15], 
    CASE WHEN ([Extent4].[vip_price4] IS NULL) THEN [Extent1].[vip_price4] ELSE [Extent4].[vip_price4] END AS [C16], 
    CASE WHEN ([Extent4].[vip_price5] IS NULL) THEN [Extent1].[vip_price5] ELSE [Extent4].[vip_price5] END AS [C17], 
    CASE WHEN ([Extent4].[base_price1] IS NULL) THEN [Extent1].[base_price1] ELSE [Extent4].[base_price1] END AS [C18], 
    CASE WHEN ([Extent4].[base_price2] IS NULL) THEN [Extent1].[base_price2] ELSE [Extent4].[base_price2] END AS [C19], 
    CASE WHEN ([Extent4].[base_price3] IS NULL) THEN [Extent1].[base_price3] ELSE [Extent4].[base_price3] END AS [C20], 
    CASE WHEN ([Extent4].[base_price4] IS NULL) THEN [Extent1].[base_price4] ELSE [Extent4].[base_price4] END AS [C21], 
    CASE WHEN ([Extent4].[base_price5] IS NULL) THEN [Extent1].[base_price5] ELSE [Extent4].[base_price5] END AS [C22], 
    CASE WHEN ([Extent4].[base_price6] IS NULL) THEN [Extent1].[base_price6] ELSE [Extent4].[base_price6] END AS [C23], 
    CASE WHEN ([Extent4].[base_price7] IS NULL) THEN [Extent1].[base_price7] ELSE [Extent4].[base_price7] END AS [C24], 
    CASE WHEN ([Extent4].[base_price8] IS NULL) THEN [Extent1].[base_price8] ELSE [Extent4].[base_price8] END AS [C25], 
    [Extent5].[stock_qty] AS [stock_qty], 
    [Extent5].[avg_cost] AS [avg_cost], 
    N'' AS [C26], 
    N'' AS [C27], 
    [Extent1].[lining_no] AS [lining_no], 
    [Extent1].[fabric_no] AS [fabric_no], 
    [Extent1].[item_picture] AS [item_picture],
            [Extent3].color_id,
            color.color_name,
            [Extent3].size_id,
            size.size_name,
            lining.lining_name,
            fabric.fabric_name
    FROM            [dbo].[t_bd_item_info] AS [Extent1]
    LEFT OUTER JOIN [dbo].[t_bd_item_brand] AS [Extent2] ON [Extent1].[item_brand] = [Extent2].[item_brand]
    LEFT OUTER JOIN [dbo].[t_bd_item_barcode] AS [Extent3] ON [Extent1].[item_no] = [Extent3].[item_no]
    LEFT OUTER JOIN [dbo].[t_pc_branch_price] AS [Extent4] ON ([Extent4].[branch_no] = (SUBSTRING(@stockNo, 0 + 1, 4)))  AND ([Extent1].[item_no] = [Extent4].[item_no])
    LEFT OUTER JOIN [dbo].[t_im_branch_stock] AS [Extent5] ON ([Extent5].[branch_no] = @stockNo) AND ([Extent1].[item_no] = [Extent5].[item_no])
    LEFT OUTER JOIN [dbo].[t_bd_branch_info] AS [Extent6] ON [Extent4].[branch_no] = [Extent6].[branch_no]
    LEFT JOIN t_bd_color_code color ON [Extent3].color_id=color.color_id
	LEFT JOIN t_bd_size_code size ON [Extent3].size_id = size.size_id
	LEFT JOIN t_bd_fabric_code fabric ON [Extent1].fabric_no = fabric.fabric_id
	LEFT JOIN t_bd_lining_code lining ON [Extent1].lining_no = lining.lining_id
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent7] ON (N'S1' = [Extent7].[type_no]) AND ([Extent1].[pro_code1] = [Extent7].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent8] ON (N'S2' = [Extent8].[type_no]) AND ([Extent1].[pro_code2] = [Extent8].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent9] ON (N'S3' = [Extent9].[type_no]) AND ([Extent1].[pro_code3] = [Extent9].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent10] ON (N'S2' = [Extent10].[type_no]) AND ([Extent1].[pro_code2] = [Extent10].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent11] ON (N'S5' = [Extent11].[type_no]) AND ([Extent1].[pro_code5] = [Extent11].[code_id])
    LEFT OUTER JOIN [dbo].[t_bd_base_code] AS [Extent12] ON (N'S6' = [Extent12].[type_no]) AND ([Extent1].[pro_code6] = [Extent12].[code_id]) where 1=1 ";
            //数据级授权
            if (sysSetSrv.UsePriceDataAuthorization())
            {
                //查询当前操作员的数据授权
                List<DataRight> dataRights = _grantSrv.GetDataRights(curOperId);
                // With price data authorization on, an operator who has no data rights at all gets
                // the " and 1=0" filter below, so the query returns no rows.
                if (dataRights.Count > 0)
                {

                    // A NoDiscount right anywhere in the list skips every brand and class filter,
                    // leaving the operator unrestricted.
                    if (!dataRights.Any(e => e.dataRightType == DataRightType.NoDiscount))
                    {
                        // Each qualifying right appends its own AND clause, so a row must satisfy
                        // every brand and class right the operator holds.
                        foreach (DataRight rightItem in dataRights)
                        {
                            //1 货品品牌
                            if (rightItem.dataRightType.Equals(DataRightType.ItemBrand) && rightItem.typeList.Count > 0)
                            {
                                //是否启用一级6位品牌
                                string brand_one_level_6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                                //拼接好授权品牌串
                                string itembrands = ListToString(rightItem.typeList);
                                // With the setting at "1", brands must match a listed value
                                // exactly. Otherwise the brand's first one or two characters are
                                // compared. For example, the list 'A','B1' admits brand "AX9"
                                // through its one-character prefix and "B1X" through its
                                // two-character prefix.
                                if ("1".Equals(brand_one_level_6bit))
                                {
                                    sql += string.Format(" and [Extent1].item_brand in ({0})", itembrands);
                                }
                                else
                                {

                                    sql += string.Format(" and ( SUBSTRING([Extent1].item_brand,1,1) in ({0})  or  SUBSTRING([Extent1].item_brand,1,2) in ({0}))", itembrands);
                                }
                            }
                            //2 货品类别
                            if (rightItem.dataRightType.Equals(DataRightType.ItemClass) && rightItem.typeList.Count > 0)
                            {
                                // The class check compares the first one or two characters of
                                // item_clsno against the granted list, in the same way as the
                                // brand prefix case.
                                string itemClssno = ListToString(rightItem.typeList);
                                sql += string.Format(" and (  SUBSTRING([Extent1].item_clsno,1,1)  in ({0})  or  SUBSTRING([Extent1].item_clsno,1,2) in ({0}))", itemClssno);
                            }
                        }
                    }
                }
                else
                {
                    sql += string.Format(" and 1=0");
                }
            }
            #region 查询货品信息
            // A null or empty list adds no code filter, leaving only the barcode and rights
            // filters.
            if (lstItemNo != null && lstItemNo.Count > 0)
            {
                List<string> itemParamNames = new List<string>();
                // Each code gets its own parameter, trimmed; a null entry throws on Trim. For
                // example, ["X", "Y"] becomes "@itemNo0,@itemNo1".
                for (int i = 0; i < lstItemNo.Count; i++)
                {
                    itemParamNames.Add("@itemNo" + i);
                    sqlParams.Add(new SqlParameter("@itemNo" + i, lstItemNo[i].Trim()));
                }
                string lstitemno = string.Join(",", itemParamNames);
                // The same parameter list is tested against five columns joined by OR. A code
                // therefore matches an item through its number, sub-number, supplier code, remark
                // or any barcode.
                sql += string.Format(" and ([Extent1].item_no in ({0}) or [Extent1].item_subno in ({0}) or [Extent1].item_supcust in ({0}) or [Extent1].item_rem in ({0}) or [Extent3].item_barcode in ({0}))", lstitemno);
            }

            // This filter is always added. Left-joined rows with no barcode have a null barcode
            // and never match, even when itemBarcode is null and sent as an empty string.
            sql += " and [Extent3].item_barcode = @itemBarcode";
            sqlParams.Add(new SqlParameter("@itemBarcode", itemBarcode ?? string.Empty));
            DataTable itemTab = ((DbContext)Repository).Database.SqlQueryForDatatable(sql, CommandType.Text, sqlParams.ToArray());

            List<InnerItemInfo> items = new List<InnerItemInfo>();
            // Builds one item object per result row. An item with several barcode rows matching
            // the filter appears once per row.
            foreach (DataRow dr in itemTab.Rows)
            {
                InnerItemInfo itemInfo = new InnerItemInfo();
                //带出信息
                itemInfo.item_no = SIConverter.TryStr(dr["item_no"]);
                itemInfo.item_name = SIConverter.TryStr(dr["item_name"]);
                itemInfo.item_subno = SIConverter.TryStr(dr["item_subno"]);
                itemInfo.item_size = SIConverter.TryStr(dr["item_size"]);
                itemInfo.price = SIConverter.TryDec(dr["price"]);
                itemInfo.item_barcode = SIConverter.TryStr(dr["item_barcode"]);
                itemInfo.item_rem = SIConverter.TryStr(dr["item_rem"]);
                itemInfo.item_supcust = SIConverter.TryStr(dr["item_supcust"]);
                itemInfo.item_clsno = SIConverter.TryStr(dr["item_clsno"]);
                itemInfo.item_brand = SIConverter.TryStr(dr["item_brand"]);
                itemInfo.item_brandname = SIConverter.TryStr(dr["item_brandname"]);
                itemInfo.unit_no = SIConverter.TryStr(dr["unit_no"]);
                itemInfo.valid_days = SIConverter.TryDec(dr["valid_days"]);
                itemInfo.main_supcust = SIConverter.TryStr(dr["main_supcust"]);
                itemInfo.purchase_spec = SIConverter.TryDec(dr["purchase_spec"]);
                itemInfo.shipment_spec = SIConverter.TryDec(dr["shipment_spec"]);
                itemInfo.purchase_tax = SIConverter.TryDec(dr["purchase_tax"]);
                itemInfo.sale_tax = SIConverter.TryDec(dr["sale_tax"]);
                itemInfo.combine_sta = SIConverter.TryStr(dr["combine_sta"]);
                itemInfo.item_stock = SIConverter.TryStr(dr["item_stock"]);
                itemInfo.status = SIConverter.TryStr(dr["status"]);
                itemInfo.try_flag = SIConverter.TryStr(dr["try_flag"]);
                itemInfo.stock_type = SIConverter.TryStr(dr["stock_type"]);
                itemInfo.product_area = SIConverter.TryStr(dr["product_area"]);
                itemInfo.item_picture = SIConverter.TryStr(dr["item_picture"]);
                itemInfo.fabric_no = SIConverter.TryStr(dr["fabric_no"]);
                itemInfo.lining_no = SIConverter.TryStr(dr["lining_no"]);
                items.Add(itemInfo);
            }
            return items;
        }
        #endregion

        /// <summary>
        /// 将参数拼成Sql串
        /// </summary>
        /// <param name="strList"></param>
        /// <returns></returns>
        public string ListToString(List<String> strList)
        {
            // Trims each entry, wraps it in single quotes and separates entries with commas. For
            // example, ["A ", "B"] gives "'A','B'". An empty list gives an empty string, which is
            // why the callers above only call this when typeList has entries. A null entry throws
            // on Trim.
            string returnStr = "";
            for (int i = 0; i < strList.Count; i++)
            {
                if (i == 0)
                {
                    returnStr = returnStr + "'" + strList[i].Trim() + "'";
                }
                else
                {
                    returnStr = returnStr + ",'" + strList[i].Trim() + "'";
                }
            }
            return returnStr;
        }



        /// <summary>
        /// 数据转换，重新构造货品详细对象
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected virtual CRDetailDTO Convert2TDetailDTO(DistinctInnerItemInfo item, string item_barcode)
        {
            //货品信息
            return new CRDetailDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_subno = item.item_subno,
                item_supcust = item.item_supcust,
                item_rem = item.item_rem,
                item_size = item.item_size,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                item_price = item.item_price,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                sale_price = item.sale_price,
                valid_days = item.valid_days,
                real_qty = 0,
                item_brandname = item.item_brandname,
                price = item.price,
                cost_price = item.avg_cost,
                stock_type = item.stock_type,
                memo = "",
                stock_qty = item.cr_stock_qty,
                cr_stock_qty = item.cr_stock_qty,
                item_barcode = item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                item_picture = item.item_picture,
                lining_name = item.lining_name,
                fabric_name = item.fabric_name
            };
        }

        /// <summary>
        /// 构建包裹表达式
        /// </summary>
        /// <typeparam name="TElement"></typeparam>
        /// <typeparam name="TValue"></typeparam>
        /// <param name="valueSelector"></param>
        /// <param name="propertyName"></param>
        /// <param name="values"></param>
        /// <returns></returns>
        public static Expression<Func<TElement, bool>> BuildContainsExpression<TElement, TValue>(
        Expression<Func<TElement, TValue>> valueSelector,
        string propertyName,
        IEnumerable<TValue> values)
        {
         
            // Despite the method name, each value becomes a string StartsWith call, so the result
            // is a prefix match, not an equality test. TValue must be string for the call to bind,
            // or Expression.Call throws.
            MethodInfo startsWithMethod = typeof(string).GetMethod("StartsWith", new Type[] { typeof(string) }); 
            // The single parameter expression is shared by every StartsWith call and by the final
            // lambda, so they all refer to the same element.
            ParameterExpression p = Expression.Parameter(typeof(TElement));
            //获取属性
            MemberExpression param = Expression.Property(p, typeof(TElement).GetProperty(propertyName)); //遍历筛选值，依次添加 equal 语句
            IEnumerable<Expression> equals = values.Select(value => (Expression)Expression.Call(param, startsWithMethod, Expression.Constant(value, typeof(TValue))));

            //累加 equal 语句
            Expression body = equals.Aggregate<Expression>((accumulate, equal) => Expression.Or(accumulate, equal));
            return Expression.Lambda<Func<TElement, bool>>(body, p);
        }

        /// <summary>
        /// 价格查询
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="operId"></param>
        /// <param name="queryParams"></param>
        /// <returns></returns>
        public ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            // A fresh item service is created on each call, and the reference DTO it returns is
            // the object updated and masked below.
            POItemService itemSrv = new POItemService();
            ReferenceInfoDTO referenceDTO = itemSrv.GetItemStockPrice(itemNo, branchNo);
            //当前操作员价格权限
            List<PriceGrantType> rightLst = _grantSrv.GetPriceRights(operId);

            ////查询成本价格及进货库存
            UpdateStockInfoForReferenceInfo(referenceDTO, loginBranchNo, queryParams);
            // Both updates run before the price masking, so any sale or wholesale price they write
            // is still zeroed when the operator lacks the right.
            UpdatePriceInfoForReferenceInfo(referenceDTO, loginBranchNo, queryParams);
            ////控制价格权限
            if (!rightLst.Contains(PriceGrantType.SalePrivilege) &&
               !rightLst.Contains(PriceGrantType.AllPricePrivilege))
            {
                // The sale price survives only with SalePrivilege or AllPricePrivilege.
                referenceDTO.sale_price = 0;
            }
            if (!rightLst.Contains(PriceGrantType.WholesalePrivilege) &&
               !rightLst.Contains(PriceGrantType.AllPricePrivilege))
            {
                // The wholesale price field survives only with WholesalePrivilege or
                // AllPricePrivilege. Each of the two checks is independent of the other.
                referenceDTO.price = 0;
            }
            return referenceDTO;
        }

        /// <summary>
        /// 获取当前机构的库存数量
        /// </summary>
        /// <param name="itemNo"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        public decimal? getBranchStockQty(string itemNo, string branchNo)
        {
            // Passes the call straight to the branch service. The nullable result lets callers
            // tell a missing stock figure apart from zero.
            return _branchSrv.GetBranchStock(itemNo, branchNo);
        }

    }
}
