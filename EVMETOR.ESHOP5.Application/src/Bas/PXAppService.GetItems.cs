/*
 * Looks up one goods item by a typed code for a price-change sheet, reading its item data, its
 * branch prices and the stock held at the given branch. GetItems builds one SQL query from a code
 * string, reads at most two rows and passes them to ValidateItems, which rejects the lookup when
 * nothing matched or when branch price changes are not allowed. GetItems then settles on a single
 * row and maps it into the caller's InnerItemInfo; the int result is 1 for one item, 0 for none or
 * rejected, and the row count when the code stays ambiguous. A second path, GetItemsByBaseWhere,
 * composes an IQueryable filter chain through the overridable GetValidQueryableItems hook instead
 * of running SQL directly.
 */
using Quartz.Util;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// 进销调价单
    /// </summary>
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, t_pc_price_flow_detail>
    {
        #region 读取商品信息

        /// <summary>
        /// 完全读取商品信息
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams"></param>
        /// <param name="itemDTO"></param>
        /// <returns>1:唯一，0：未找到商品；>1:读取到多个商品</returns>
        public int GetItems(string stockNo, string areaNo, bool isAreaLogin, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out InnerItemInfo itemDTO, ref string msg)
        {
            // Filled by ValidateItems; it equals the query rows when validation passes.
            List<DistinctInnerItemInfo> validItems;

            // Assigned first so the out parameter holds an empty object on every early return of
            // 0.
            itemDTO = new InnerItemInfo();
            StringBuilder sb = new StringBuilder();
            var itemNo = (queryParams.ContainsKey("itemNo") ? queryParams["itemNo"].TryStr() : "");
            // blurry holds the IsItemExactMatch flag: true selects equality matching on six
            // columns and makes an unresolved two-row result return 0; false selects LIKE
            // matching.
            var blurry = (queryParams.ContainsKey("IsItemExactMatch") ? queryParams["IsItemExactMatch"].TryBool() : false);
            List<SqlParameter> parameters = new List<SqlParameter>();

            // TOP 2 is enough to tell none, one or several matches apart, so itemsCount below
            // never exceeds 2; with five matching items only two rows come back. DISTINCT inside
            // the derived table collapses rows that the barcode join repeats, because no barcode
            // column is selected.
            sb.Append("select  top 2 * from (SELECT distinct item.item_no,item.item_name,item.item_subno,item.item_size,item.price as item_price,");
            sb.Append("item.item_clsno,item.item_brand,item.unit_no,item.combine_sta,item.status,item.branch_price,item.purchase_tax,");
            sb.Append("item.sale_tax,item.purchase_spec,item.shipment_spec,item.item_supcust,item.main_supcust,item.item_stock,");
            sb.Append("item.item_rem,item.pro_code1,item.pro_code2,item.pro_code3,item.pro_code4,item.pro_code5,item.pro_code6,");
            sb.Append("item.valid_days,item.product_area,item.stock_type,pc.branch_no,");
            sb.Append("item.sale_min_price,");
            // Without a branch price row sale_flag is an empty string; with one, the branch flag
            // wins and the item flag fills a null.
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN '' WHEN (pc.sale_flag IS NULL) THEN item.sale_flag ELSE pc.sale_flag END AS sale_flag,");
            // Price resolution: no branch price row, or a null branch price, gives item.price,
            // except that a branch whose trade_type is '8' gets 0. Example: item.price 12.5, no pc
            // row, trade_type '8' gives 0; trade_type '1' gives 12.5.
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END WHEN (pc.price IS NULL) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.price END ELSE pc.price END AS price,");
            // Unlike price, the trade_type '8' zero applies to base_price only when no branch
            // price row exists; a row with a null base_price falls back to item.base_price.
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.base_price END WHEN (pc.base_price IS NULL) THEN item.base_price ELSE pc.base_price END AS base_price, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN CASE WHEN (('8' = info.trade_type) AND (info.trade_type IS NOT NULL)) THEN cast(0 as decimal(18)) ELSE item.sale_price END WHEN (pc.sale_price IS NULL) THEN item.sale_price ELSE pc.sale_price END AS sale_price, ");
            // These member and level prices are 0 when the branch has no price row, and use the
            // item column only when the row exists but that column is null.
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price IS NULL) THEN item.vip_price ELSE pc.vip_price END AS vip_price, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.scheme_price IS NULL) THEN item.scheme_price ELSE pc.scheme_price END AS scheme_price, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price2 IS NULL) THEN item.vip_price2 ELSE pc.vip_price2 END AS vip_price2, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price3 IS NULL) THEN item.vip_price3 ELSE pc.vip_price3 END AS vip_price3, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price4 IS NULL) THEN item.vip_price4 ELSE pc.vip_price4 END AS vip_price4, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.vip_price5 IS NULL) THEN item.vip_price5 ELSE pc.vip_price5 END AS vip_price5, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price1 IS NULL) THEN item.base_price1 ELSE pc.base_price1 END AS base_price1, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price2 IS NULL) THEN item.base_price2 ELSE pc.base_price2 END AS base_price2,");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price3 IS NULL) THEN item.base_price3 ELSE pc.base_price3 END AS base_price3, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price4 IS NULL) THEN item.base_price4 ELSE pc.base_price4 END AS base_price4, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price5 IS NULL) THEN item.base_price5 ELSE pc.base_price5 END AS base_price5, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price6 IS NULL) THEN item.base_price6 ELSE pc.base_price6 END AS base_price6, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price7 IS NULL) THEN item.base_price7 ELSE pc.base_price7 END AS base_price7, ");
            sb.Append("CASE WHEN ((pc.branch_no IS NULL) AND (pc.item_no IS NULL)) THEN cast(0 as decimal(18)) WHEN (pc.base_price8 IS NULL) THEN item.base_price8 ELSE pc.base_price8 END AS base_price8, ");
            // Stock quantity and average cost are 0 when the branch holds no stock row for the
            // item.
            sb.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.stock_qty END AS stock_qty, ");
            sb.Append("CASE WHEN ((s.item_no IS NULL) AND (s.branch_no IS NULL)) THEN cast(0 as decimal(18)) ELSE s.avg_cost END AS avg_cost ");
            sb.Append(" FROM t_bd_item_info AS item ");
            sb.Append(" LEFT JOIN t_bd_item_barcode AS barcode ON item.item_no = barcode.item_no ");
            // Branch prices are keyed by the first four characters of stockNo, while stock and
            // trade_type use the full stockNo.
            sb.Append(" LEFT JOIN t_pc_branch_price AS pc ON pc.branch_no=@branch_no1 AND pc.item_no=item.item_no ");
            sb.Append(" LEFT JOIN t_im_branch_stock AS s ON s.branch_no=@branch_no AND item.item_no = s.item_no ");
            // ON 1=1 attaches the branch trade_type to every item row; when the branch row is
            // missing, trade_type is null and the '8' cases do not apply.
            sb.Append(" LEFT JOIN (SELECT trade_type FROM t_bd_branch_info AS info where info.branch_no=@branch_no) AS info ON 1=1  ");
            parameters.Add(new SqlParameter("@branch_no", stockNo));
            // stockNo must be at least four characters, or Substring throws
            // ArgumentOutOfRangeException.
            parameters.Add(new SqlParameter("@branch_no1", stockNo.Substring(0, 4)));

            // The system setting overrides the request flag: when it is "1", only item_no and
            // item_subno are matched, whatever IsItemExactMatch says.
            bool exactQuery = _sysSetSrv.GetSystemValByVarId("PXGetItemExactQuery", "0") == "1";
            if (exactQuery)
            {
                sb.Append(" WHERE (item.item_no = @item_no ");
                sb.Append(" OR item.item_subno = @item_no) ");
                parameters.Add(new SqlParameter("@item_no", itemNo));
            }
            else if (blurry)
            {
                // Equality across code, sub-code, supplier code, remark, name and barcode.
                sb.Append(" WHERE (item.item_no = @item_no ");
                sb.Append(" OR item.item_subno = @item_no ");
                sb.Append(" OR item.item_supcust = @item_no ");
                sb.Append(" OR item.item_rem = @item_no ");
                sb.Append(" OR item.item_name = @item_no ");
                sb.Append(" OR barcode.item_barcode = @item_no )");
                parameters.Add(new SqlParameter("@item_no", itemNo));
            }
            else
            {
                sb.Append(" WHERE (item.item_no LIKE @item_no ");
                sb.Append(" OR item.item_subno LIKE @item_no ");
                sb.Append(" OR item.item_supcust LIKE @item_no ");
                sb.Append(" OR item.item_rem LIKE @item_no ");
                sb.Append(" OR item.item_name LIKE @item_no ");
                sb.Append(" OR barcode.item_barcode LIKE @item_no )");
                // The code is wrapped in wildcards, so "123" becomes "%123%" and matches any value
                // containing it; % or _ typed in the code also act as patterns.
                parameters.Add(new SqlParameter("@item_no", "%" + itemNo + "%"));
            }
            // Closing the derived table here makes TOP 2 apply after DISTINCT.
            sb.Append(" ) as t ");

            //根据返回值处理
            List<DistinctInnerItemInfo> items = Repository.Database.SqlQuery<DistinctInnerItemInfo>(sb.ToString(), parameters.ToArray()).ToList();

            // A 0 result means no rows or a branch price restriction, with msg already set.
            int result = ValidateItems(items, itemNo, out validItems, areaNo, stockNo, isAreaLogin, ref msg);
            if (result == 0)
            {
                return 0;
            }

            var dumpItems = validItems;
            var itemsCount = dumpItems.Count();
            if (dumpItems.Count != 1)
            {
                // Two rows: prefer the one whose item_no, item_subno or item_rem equals the typed
                // code exactly; Find takes the first in list order, and the SQL gives no ORDER BY.
                var item = dumpItems.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (item == null)
                {
                    // No exact hit leaves the lookup ambiguous: LIKE and setting-driven searches
                    // return the count (2) so the caller can offer a choice, while equality
                    // searches return 0. msg is not set on either path.
                    if (!blurry)
                    {
                        return itemsCount;
                    }
                    else
                    {
                        return 0;
                    }
                }
                base.Mapper(item, itemDTO);
                return 1;
            }

            var singleItem = dumpItems.First();
            base.Mapper(singleItem, itemDTO);
            return 1;
        }

        private int ValidateItems(List<DistinctInnerItemInfo> items, string itemNo, out List<DistinctInnerItemInfo> validItems, string areaNo, string branchNo, bool isAreaLogin, ref string msg)
        {
            // Left empty on every rejected path.
            validItems = new List<DistinctInnerItemInfo>();
            // A null list is treated as no matches.
            items = items ?? new List<DistinctInnerItemInfo>();

            if (items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // The branch-price checks run on a single match; with two rows, on the exact code hit
            // that the caller takes.
            if (items.Count == 1)
            {
                var validItem = items.First();

                // Any branch other than "0000" is refused an item whose branch_price flag is "0".
                if (branchNo != "0000" && validItem.branch_price == "0")
                {
                    msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                    return 0;
                }

                // Area logins face an extra check: even branch "0000" is refused unless areaNo
                // equals the id returned for branch "0000".
                if (isAreaLogin && validItem.branch_price == "0")
                {
                    var brand = new Common.CommonAppService().QueryBranchAreasByBranchId("0000");
                    if (areaNo != brand.id)
                    {
                        msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                        return 0;
                    }
                }

                validItems = items;
                return 1;
            }

            // With two rows the same restrictions apply only to the exact code hit that GetItems
            // will take; when no row hits exactly, no restriction is checked and both rows pass.
            var hit = items.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
            // && binds tighter than ||, so the area lookup runs only for branch "0000" with an
            // area login.
            if (hit != null && hit.branch_price == "0" && (branchNo != "0000" || isAreaLogin && areaNo != new Common.CommonAppService().QueryBranchAreasByBranchId("0000").id))
            {
                msg = string.Format("商品【{0}】不允许分店变价！", itemNo);
                return 0;
            }
            validItems = items;
            return 1;
        }

        private List<DistinctInnerItemInfo> DistinctQueryableItems(List<InnerItemInfo> items)
        {
            // Copies each row field by field into the distinct type; a null sale_price becomes 0,
            // and the other fields keep their values.
            var mids = items.Select(i => new DistinctInnerItemInfo() { item_no = i.item_no, valid_days = i.valid_days, item_name = i.item_name, item_subno = i.item_subno, item_size = i.item_size, item_price = i.item_price, item_rem = i.item_rem, item_supcust = i.item_supcust, item_clsno = i.item_clsno, item_brand = i.item_brand, unit_no = i.unit_no, pro_code1 = i.pro_code1, pro_code2 = i.pro_code2, pro_code3 = i.pro_code3, pro_code4 = i.pro_code4, pro_code5 = i.pro_code5, pro_code6 = i.pro_code6, main_supcust = i.main_supcust, purchase_spec = i.purchase_spec, shipment_spec = i.shipment_spec, purchase_tax = i.purchase_tax, sale_tax = i.sale_tax, combine_sta = i.combine_sta, item_stock = i.item_stock, status = i.status, stock_type = i.stock_type, branch_no = i.branch_no, sale_flag = i.sale_flag, price = i.price, base_price = i.base_price, sale_price = (i.sale_price ?? 0), vip_price = i.vip_price, scheme_price = i.scheme_price, vip_price2 = i.vip_price2, vip_price3 = i.vip_price3, vip_price4 = i.vip_price4, vip_price5 = i.vip_price5, base_price1 = i.base_price1, base_price2 = i.base_price2, base_price3 = i.base_price3, base_price4 = i.base_price4, base_price5 = i.base_price5, base_price6 = i.base_price6, base_price7 = i.base_price7, base_price8 = i.base_price8, product_area = i.product_area, branch_price = i.branch_price, stock_qty = i.stock_qty, avg_cost = i.avg_cost });
            // Which rows count as duplicates is decided entirely by InnerItemInfoComparer.
            var distinct = mids.Distinct(new InnerItemInfoComparer());
            return distinct.ToList();
        }
        /// <summary>
        /// 根据基础查询条件查询商品，未分页
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // An absent itemNo key gives an empty search code.
            string itemNo = (dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "");

            // Each step only composes the query; nothing runs until the caller enumerates the
            // result.
            IQueryable<InnerItemInfo> items = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            items = GetValidQueryableItems(items);
            // Each returned expression is chained with Where, so all of them must hold; a null or
            // empty list adds no filter.
            List<Expression<Func<InnerItemInfo, bool>>> whre = CreateSelectItemWhereExpr(dicQueryParams);
            if (whre != null && whre.Count > 0)
            {
                foreach (var expr in whre)
                {
                    items = items.Where(expr);
                }
            }
            return items;
        }
        /// <summary>
        /// 有效商品过滤
        /// </summary>
        /// <param name="items">分页的OKQueryable {IQueryable<T>}</param>
        /// <returns>分页的OKQueryable {IQueryable<T>}</returns>
        protected virtual IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Default hook returns the query unchanged; overrides can narrow it, and their filter
            // runs before the request's where expressions.
            return items;
        }
        #endregion

    }
}
