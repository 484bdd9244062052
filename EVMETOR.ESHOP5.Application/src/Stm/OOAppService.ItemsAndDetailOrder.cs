/*
 * Looks up items for wholesale order entry and sets the sort order and quantities of order detail
 * rows. GetItems reads its options from queryParams and, when the input starts with the configured
 * fresh-code prefix, rewrites the item number and keeps the parsed amount and weight flag. It then
 * builds an item query, narrows it with extra filters, caps it, validates it and collapses the
 * rows into distinct items. If one item is chosen, getItemsEx turns it into an OOItemDTO. GetItems
 * returns 0 on rejection, the distinct count when no single item fits, and 1 when itemDTO is
 * filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Stm;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 批发
    /// </summary>
    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO,
        OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 单据商品录入
        /// </summary>
        /// <param name="stockNo"></param>
        /// <param name="queryParams">查询参数，其中isItemExactMatch表示是否操作条码精确匹配，如领用，退公司，调拨等</param>
        /// <param name="curOperId"></param>
        /// <param name="curBranchNo"></param>
        /// <param name="itemDTO"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        public override int GetItems(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, out OOItemDTO itemDTO, ref string msg)
        {
            // itemDTO is an out parameter, so it is set first; every path that returns 0 or a
            // count leaves it null.
            itemDTO = null;

            // Missing keys fall back to defaults: no exact matching, a page size of 200, and empty
            // strings for the text options.
            bool bCheckExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool(queryParams["isItemExactMatch"]) : false;
            int popPageSizeSet = queryParams.ContainsKey("popPageSizeSet") ? SIConverter.TryInt(queryParams["popPageSizeSet"]) : 200;
            string itemNo = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            string filterItemNoType = queryParams.ContainsKey("filterItemNoType") ? Convert.ToString(queryParams["filterItemNoType"]) : "";
            string requirePlace = queryParams.ContainsKey("requirePlace") ? Convert.ToString(queryParams["requirePlace"]) : "";
            string discount = queryParams.ContainsKey("discount") ? Convert.ToString(queryParams["discount"]) : "";

            #region 生鲜码处理
            // The prefix comes from the system setting pos_plu_freshno, with the second argument
            // as the fallback value; an empty setting turns fresh-code parsing off.
            string plu_freshno = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string tmpItemNo = "";
            bool bFreshItem = false;
            bool bFreshWgt = false;
            decimal decFreshAmt = 0m;
            decimal decFreshWgt = 0m;
            // 解析生鲜金额
            if (!string.IsNullOrEmpty(plu_freshno) && itemNo.StartsWith(plu_freshno))
            {
                // The prefix test runs on the untrimmed input, but the parser gets the trimmed
                // value; only when it flags a fresh item does the parsed item number replace the
                // input for the rest of the lookup and in messages.
                FreshItemParse(plu_freshno, itemNo.Trim(), ref tmpItemNo, ref bFreshItem, ref bFreshWgt, ref decFreshAmt, ref decFreshWgt);
                if (bFreshItem)
                {
                    itemNo = tmpItemNo;
                }
            }
            #endregion

            #region 按编码、条码和名称查找，提取符合条件的商品
            IQueryable<InnerItemInfo> queryableItems = null;
            // A non-empty requirePlace switches to the query variant that also searches by item
            // name and place.
            if (string.IsNullOrEmpty(requirePlace))
            {
                queryableItems = GetLikeQueryableItems(stockNo, curOperId, itemNo, bCheckExactMatch);
            }
            else
            {
                queryableItems = GetLikeQueryableItemsWithItemNameAndPlaceQuery(stockNo, curOperId, itemNo, bCheckExactMatch);
            }
            // Each returned expression is chained with Where, so all of them must hold; a null or
            // empty list leaves the query unchanged.
            var onItemEnterWhereExprList = CreateOnItemEnterWhereExpr(queryParams);
            if (onItemEnterWhereExprList != null && onItemEnterWhereExprList.Count > 0)
            {
                foreach (var onItemEnterWhereExpr in onItemEnterWhereExprList)
                {
                    queryableItems = queryableItems.Where(onItemEnterWhereExpr);
                }
            }

            // With the default of 200, at most 200 rows are fetched here.
            var innerItemInfoList = queryableItems.Take(popPageSizeSet).ToList(); // 必须ToList，保留底层结果集
            // The type filter runs only when exactly one row came back; with several rows none are
            // excluded. Contains is a substring test on the filter string, so any combine_sta
            // found inside filterItemNoType removes the row.
            if (innerItemInfoList.Count == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // 如果结果只有一条还要进一步排除特定的type
                innerItemInfoList = innerItemInfoList.Where(p => !filterItemNoType.Contains(p.combine_sta)).ToList();
                if (innerItemInfoList.Count == 0)
                {
                    // 例外的情况，记录提示
                    var itemNoTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                    return 0;
                }
            }

            List<InnerItemInfo> validItemInfoList = null;
            // A result of 0 ends the lookup with 0, and msg passes back to the caller by
            // reference.
            int validResult = ValidateItems(innerItemInfoList, itemNo, out validItemInfoList, ref msg);
            if (validResult == 0)
            {
                return 0;
            }
            #endregion

            #region 根据编码、条码和名称查找完成后的结果判定，考虑同款多商编码优先

            // Counting distinct items rather than raw rows decides whether one item matched.
            List<DistinctInnerItemInfo> distItemInfoList = DistinctQueryableItems(validItemInfoList);
            int itemCount = distItemInfoList.Count();
            // A count of 0 also lands here: Find returns null, so 0 is returned either way. With 3
            // distinct items where one has item_subno equal to the input, that item is chosen and
            // 1 is returned; with no such match and exact matching off, 3 is returned.
            if (itemCount != 1)
            {
                // 非单一匹配的款号，根据itemNo进行优先匹配找到的商品
                // 匹配款号、副编号或者备注(等同款号查找)
                DistinctInnerItemInfo itemInfo = distItemInfoList.Find(c => c.item_no == itemNo || c.item_subno == itemNo || c.item_rem == itemNo);
                if (itemInfo == null)
                {
                    // 非单一匹配的款号，且找不到与输入条码精确匹配的商品，禁止继续匹配，避免条码扫描变成模糊匹配
                    if (bCheckExactMatch)
                    {
                        return 0;
                    }
                    else
                    {
                        return itemCount;
                    }
                }

                // 匹配商品信息
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, itemInfo);
                return 1;
            }
            else
            {
                DistinctInnerItemInfo itemInfo = distItemInfoList.First();
                // 匹配商品信息
                itemDTO = getItemsEx(stockNo, queryParams, curOperId, curBranchNo, itemDTO, discount, bFreshItem, bFreshWgt, decFreshAmt, itemInfo);
                return 1;
            }

            #endregion
        }

        /// <summary>
        /// Price and promotion-name data are filled on the item before it is converted, so the DTO
        /// carries them. Then the fresh-code amount and weight flag are applied to the DTO, which
        /// is refreshed last. A non-numeric discount makes Convert.ToDecimal throw a
        /// FormatException.
        /// </summary>
        private OOItemDTO getItemsEx(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo, OOItemDTO itemDTO, string discount, bool bFreshItem, bool bFreshWgt, decimal decFreshAmt, DistinctInnerItemInfo item)
        {
            CompletePriceInfo(item, stockNo, queryParams, curOperId, curBranchNo);
            CompleteProCodeName(item);
            itemDTO = Convert2ItemDTO(item);
            if (!string.IsNullOrEmpty(discount))
            {
                item.num1 = Convert.ToDecimal(discount);
            }
            //生鲜
            FreshItem(itemDTO, bFreshItem, decFreshAmt, bFreshWgt);
            RefreshItemDTO(itemDTO);
            return itemDTO;
        }

        #region 获取数据
        /// <summary>
        /// Builds a SQL order clause. A null or empty order becomes row_id. Known names map to
        /// fixed table columns; size_group and sale_total sort by detail.row_id. For example, order
        /// "item_barcode" with asc false gives "order by barcode.item_barcode desc".
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string result = string.Empty;
            string orderField = string.Empty;
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    case "size_group":
                    case "sale_total":
                        orderField = "detail.row_id";
                        break;
                    case "flow_id":
                        orderField = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderField = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderField = "detail.item_no";
                        break;
                    case "item_barcode":
                        orderField = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderField = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderField = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderField = "barcode.color_id";
                        break;
                    case "size_id":
                        orderField = "barcode.size_id";
                        break;
                    default:    //防止sql注入
                        // Only a plain identifier, or alias.identifier, is copied into the clause.
                        // For example, "detail.qty" passes, while "qty desc" or anything with
                        // spaces or symbols falls back to detail.row_id.
                        orderField = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;

                }
            }
            result = string.Format("order by {0} {1}", orderField, asc ? "asc" : "desc");
            return result;
        }

        /// <summary>
        /// In-memory counterpart of the SQL ordering: it starts from the base selector and replaces
        /// it for the listed fields; any other name keeps the base result. Unlike the SQL version,
        /// sale_total sorts by its own value here.
        /// </summary>
        protected override Func<OODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The base selector is fetched first so that the default branch can return it
            // unchanged.
            Func<OODetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    orderBy = (OODetailDTO e) => e.sale_price;
                    break;
                case "sale_total":
                    orderBy = (OODetailDTO e) => e.sale_total;
                    break;
                case "produce_date":
                    orderBy = (OODetailDTO e) => e.produce_date;
                    break;
                case "valid_date":
                    orderBy = (OODetailDTO e) => e.valid_date;
                    break;
                case "product_area":
                    orderBy = (OODetailDTO e) => e.product_area;
                    break;
                case "vip_price":
                    orderBy = (OODetailDTO e) => e.vip_price;
                    break;
                case "item_barcode":
                    orderBy = (OODetailDTO e) => e.item_barcode;
                    break;
                default:
                    break;
            }
            return orderBy;
        }
        #endregion
        #region 刷新
        protected override void RefreshBarcodeDetailTable(DataTable bdTable)
        {
            // 销售的价格和总应收金额取录入时的价格和总额
            for (int i = 0; i < bdTable.Rows.Count; i++)
            {
                DataRow row = bdTable.Rows[i];
                // Values that cannot be converted fall back to the second argument, so a bad qty
                // or valid_price counts as 0.
                decimal real_qty = SIConverter.TryDec(row["real_qty"], 1);
                decimal qty = SIConverter.TryDec(row["qty"], 0);
                decimal sub_amt = SIConverter.TryDec(row["sub_amt"], 0);
                decimal valid_price = SIConverter.TryDec(row["valid_price"], 0);

                // 批发厂家发出数量=实发数

                row["real_qty"] = qty;
                // The row total is recomputed from qty, not from the stored amount. For example,
                // qty 3 at valid_price 12.5 gives sub_amt 37.5, and real_qty is overwritten with
                // 3.
                row["sub_amt"] = qty * valid_price;
            }
        }
        #endregion

        #region 辅助方法

        #endregion
    }
}
