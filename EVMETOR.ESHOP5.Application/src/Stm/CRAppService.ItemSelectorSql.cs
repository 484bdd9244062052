/*
 * Builds the SQL text for the stock-count item selector and reorders or adjusts the item lists it
 * returns. Each filter builder first asks GetItemsByBaseWhereSQL for the base item query, then
 * appends AND conditions on category, brand, supplier or an explicit item list. Values are quoted
 * after EscapeSqlValue doubles their single quotes. Outside scan mode the same condition also
 * replaces the "and 100=100" placeholder inside the base SQL, so it appears twice. SortList orders
 * the results using the "sort" and "order" query parameters, and SetBarcodeStockQty swaps in
 * barcode stock for scan entry.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using Quartz;
using EVMETOR.Common;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存-盘点
    /// </summary>
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        #region 私有方法

        /// <summary>
        /// 筛选商品列表操作
        /// </summary>
        /// <param name="items">The items.</param>
        /// <param name="dicQueryParams">The dic query parameters.</param>
        protected virtual List<CRItemDTO> SortList(List<CRItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            string orderName;

            // With no "sort" key the list is always sorted ascending by item_no. When "sort" is
            // present, the "order" key must also exist, or the dictionary indexer throws.
            if (dicQueryParams.ContainsKey("sort"))
            {
                orderName = Convert.ToString((dicQueryParams["sort"] != null)
                    ? Convert.ToString(dicQueryParams["sort"])
                    : "item_no");


                Func<CRItemDTO, object> order = null;

                // The "order" value is called dynamically, so it must expose ToObject<string>(),
                // as a JSON token does. Anything other than exactly "asc", including a null value,
                // gives a descending sort.
                bool isAsc = ((dicQueryParams["order"] != null) ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "") == "asc";

                // An empty "sort" string skips sorting and returns the caller's own list instance;
                // the other paths return a new list.
                if (!string.IsNullOrEmpty(orderName))
                {

                    switch (orderName)
                    {
                        case "item_no":
                            order = (e => e.item_no);
                            break;
                        case "item_subno":
                            order = (e => e.item_subno);
                            break;
                        case "item_name":
                            order = (e => e.item_name);
                            break;
                        case "unit_no":
                            order = (e => e.unit_no);
                            break;
                        case "item_size":
                            order = (e => e.item_size);
                            break;
                        case "item_rem":
                            order = (e => e.item_rem);
                            break;
                        case "price":
                            order = (e => e.price);
                            break;
                        case "stock_qty":
                            order = (e => e.stock_qty);
                            break;
                        // Unknown column names fall back to item_no, so a bad sort name is never
                        // an error.
                        default:
                            order = (e => e.item_no);
                            break;
                    }



                    // Both sorts go through the object-typed key, so each comparison runs on the
                    // boxed property values, e.g. price compared as a number and item_name as a
                    // string.
                    items = isAsc ? items.OrderBy(order).ToList() : items.OrderByDescending(order).ToList();
                }
            }
            else
            {
                Func<CRItemDTO, object> order = (e => e.item_no);
                items = items.OrderBy(order).ToList();
            }

            return items;
        }

        public void  SetBarcodeStockQty(List<CRItemDTO> itemList, string stockNo, string gridPattern)
        {
            // The grid pattern is trimmed and compared with Scan without regard to case here,
            // whereas the SQL builders below compare it exactly.
            if (   !string.IsNullOrWhiteSpace(gridPattern) && gridPattern.Trim().ToLower() == GridPattern.Scan.ToString().ToLower()   //扫描录入商品
                && itemList.Any() )
            {
                // In scan mode the barcode-level stock replaces stock_qty for every item, and a
                // null bstock_qty becomes 0.
                itemList.ForEach(p => p.stock_qty = p.bstock_qty ?? 0);
            }
        }

        /// <summary>
        /// “商品选择器”：按商品分类查询
        /// </summary>
        /// <param name="id">商品分类编号</param>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">操作人</param>
        /// <param name="gridPattern">商品展示方式</param>
        /// <returns></returns>
        protected virtual string GetItemsByClsNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            // The five-argument call resolves to the string-gridPattern overload at the end of
            // this class, which passes false for the last flag.
            var sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo,gridPattern);
            if (!string.IsNullOrEmpty(id.Trim()))
            {

                // Trailing % makes this a prefix match: id "01" gives " and ii.item_clsno like
                // '01%'", which matches 01, 0101, 0102 and so on. A blank id adds no filter, and a
                // null id throws on Trim.
                sql = sql + " and ii.item_clsno like '" + EscapeSqlValue(id.Trim()) + "%'";

                if (gridPattern != GridPattern.Scan.ToString())//非扫描录入
                {
                    // In scan mode only the appended copy of the condition is used, and the
                    // placeholder in the base SQL stays unchanged.
                    sql = sql.Replace("and 100=100", " and ii.item_clsno like '" + EscapeSqlValue(id.Trim()) + "%'");
                }
            }


            return sql;
        }

        /// <summary>
        /// “商品选择器”：按品牌查询
        /// </summary>
        /// <param name="id">品牌编号</param>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">操作员编号</param>
        /// <param name="gridPattern">商品展示方式</param>
        /// <returns></returns>
        protected virtual string GetItemsByBrandNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Standard")
        {
            var sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo,gridPattern);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // System setting brand_one_level_6bit, read with "0" as its default, chooses
                // between exact brand matching ("1") and prefix matching (any other value).
                var brandSetting = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(brandSetting))
                {
                    // With exact matching, a brand id matches only itself and never its child
                    // codes.
                    sql = sql + " and ii.item_brand = '" + EscapeSqlValue(id.Trim()) + "'";

                    if (gridPattern != GridPattern.Scan.ToString())//非扫描录入
                    {
                        sql = sql.Replace("and 100=100", " and ii.item_brand = '" + EscapeSqlValue(id.Trim()) + "'");
                    }
                }
                else
                {
                    // With prefix matching, brand id "12" also matches brands such as "1201".
                    sql = sql + " and ii.item_brand like '" + EscapeSqlValue(id.Trim()) + "%'";

                    if (gridPattern != GridPattern.Scan.ToString())//非扫描录入
                    {
                        sql = sql.Replace("and 100=100", " and ii.item_brand like '" + EscapeSqlValue(id.Trim()) + "%'");
                    }
                }
            }
            return sql;
        }

        /// <summary>
        /// “商品选择器”：按供应商查询
        /// </summary>
        /// <param name="id">供应商编号</param>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="dicQueryParams">查询条件</param>
        /// <param name="curOperId">操作员编号</param>
        /// <param name="curBranchNo">当前机构编号</param>
        /// <param name="gridPattern">商品展示方式</param>
        /// <returns></returns>
        protected virtual string GetItemsBySupplyNoSQL(string id, string stockNo, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, string gridPattern = "Detail")
        {
            var sql = GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo,gridPattern);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // The supplier filter is always an exact match on the item's main supplier. Unlike
                // the category and brand builders, this one defaults to the Detail grid pattern.
                sql = sql + " and ii.main_supcust = '" + EscapeSqlValue(id.Trim()) + "'";

                if (gridPattern != GridPattern.Scan.ToString())//非扫描录入
                {
                    sql = sql.Replace("and 100=100", " and ii.main_supcust = '" + EscapeSqlValue(id.Trim()) + "'");
                }
            }
            return sql;
        }

        /// <summary>
        /// 转义SQL字符串值中的单引号
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside its SQL literal, e.g. a'b
            // becomes a''b. A null value returns null.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        /// <summary>
        /// 按商品编号查询
        /// </summary>
        /// <param name="stockNo">仓库编号</param>
        /// <param name="dicQueryParams"></param>
        /// <param name="curOperId">当前用户编号</param>
        /// <param name="gridPattern">商品展示方式</param>
        /// <returns></returns>
        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId,
            string curBranchNo, List<string> lstItem, bool isItemBarcode = false, string gridPattern = "Standard")
        {
            StringBuilder sbr = new StringBuilder();
            // Above 100 items the values are loaded into a session temp table. Exactly 100 still
            // uses an IN list, while 101 switches to the temp table.
            if(lstItem.Count > 100)
            {
                // Dropping any existing #t_import_cr first lets this batch run repeatedly on the
                // same connection. The table must be created and filled before the select that
                // follows in the same batch.
                sbr.Append(@"IF OBJECT_ID('tempdb..#t_import_cr', 'U') IS NOT NULL
  DROP TABLE #t_import_cr
CREATE TABLE #t_import_cr (item_no varchar(40));
INSERT INTO #t_import_cr (item_no)
");
                for (int i = 0; i < lstItem.Count; i++)
                {
                    if(i > 0)
                        sbr.Append("UNION "); 
                    // Rows are joined with UNION, which also drops duplicate values, e.g. A, B, A
                    // inserts two rows.
                    sbr.AppendFormat("SELECT '{0}' ", EscapeSqlValue(lstItem[i]));
                }
                sbr.Append(Environment.NewLine);
            }
            // This overload passes true as the final flag, while the overload below passes false.
            sbr.Append(GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern, true));
            if(lstItem.Count > 100)
            {
                // Barcode mode matches the list against [Extent23].[item_barcode], so it relies on
                // the base SQL exposing that alias; otherwise it matches ii.item_no.
                if (isItemBarcode)
                    sbr.Append(" AND EXISTS (SELECT 1 FROM #t_import_cr t1 WHERE [Extent23].[item_barcode] = t1.item_no) ");
                else
                    sbr.Append(" AND EXISTS (SELECT 1 FROM #t_import_cr t1 WHERE ii.item_no = t1.item_no) ");
            }
            else 
            if (lstItem.Count > 0)
            {
                // Builds a quoted, comma-joined list, e.g. A and B' become 'A','B'''. An empty
                // list adds no condition and so returns every item the base query allows.
                string itemnoin = lstItem.Select(x => @"'" + EscapeSqlValue(x) + @"'").Aggregate((x, y) => x + @"," + y);
                if (isItemBarcode)
                    sbr.AppendFormat(" AND [Extent23].[item_barcode] IN ({0}) ", itemnoin);
                else
                    sbr.AppendFormat(" AND ii.item_no IN ({0}) ", itemnoin);
            }

            return sbr.ToString();
        }

        protected virtual string GetItemsByBaseWhereSQL(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId,
            string curBranchNo, string gridPattern = "Detail")
        {
            // The string-pattern entry point the category, brand and supplier builders use. It
            // defaults to Detail, and every appended "and" clause assumes the returned SQL ends
            // inside its WHERE clause.
            return GetItemsByBaseWhereSQL(stockNo, dicQueryParams, curOperId, curBranchNo, gridPattern, false);
        }
    }


}
