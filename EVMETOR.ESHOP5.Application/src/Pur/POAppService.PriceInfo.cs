/*
 * Fills purchase-order rows with a purchase price, a sale price and, for detail rows, a prior cost
 * price for one stock, and points three item-query filter hooks at one shared where-expression
 * builder. Both CompletePriceInfo overloads take the same steps in order. They read the supplier
 * from queryParams and fetch base prices with GetValidPrice. They then try GetValidPriceAfterPF,
 * whose non-null prices override the base ones. Next they fetch sale prices from getItemPriceBase
 * with type "2", and the list overload also fetches average cost. Each row takes its values from
 * the entry whose item_no matches.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购单据
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {


        /// <summary>
        /// 商品选择时，根据查询条件生成where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>where表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateOnItemEnterWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // The item-enter, scan and multi-select hooks all return CreateBaseWhereExpr's result,
            // so changing that builder changes the filtering for all three.
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 根据dis_price信息补充appItems的pirce (进价)和 sale_price（零售价）
        /// </summary>
        /// <param name="item">基础数据商品信息</param>
        /// <param name="stockNo">门店</param>
        /// <param name="queryParams">查询条件信息</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前机构</param>
        protected override void CompletePriceInfo(DistinctInnerItemInfo item, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // With no item, no item number or no operator id, the item is returned untouched and
            // no price lookup runs.
            if (item == null || string.IsNullOrEmpty(item.item_no) || string.IsNullOrEmpty(curOperId))
                return;
            List<string> itemNos = new List<string>() { item.item_no };
            // A missing "supplyNo" key becomes an empty string; queryParams itself must not be
            // null because ContainsKey is called on it.
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);
            try
            {
                // Any exception here is swallowed, so pfPriceLst stays the empty list and the
                // GetValidPrice result is kept.
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }

            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");

            if (priceLst != null && priceLst.Count > 0)
            {
                // First throws if the list is non-empty but has no entry for this item_no. The
                // assignment happens even when the matched price is null.
                item.price = priceLst.First(s => s.item_no == item.item_no).price;
            }

            if (pfPriceLst != null && pfPriceLst.Count > 0)
            {
                var price = pfPriceLst.First(s => s.item_no == item.item_no).price;
                // Only a non-null value overrides the base price. For example, a base price of 10
                // with a null PF price stays 10, while a PF price of 8 gives 8.
                if (price.HasValue)
                    item.price = price;
            }

            if (salePriceLst != null && salePriceLst.Count > 0)
            {
                item.sale_price = salePriceLst.First(s => s.item_no == item.item_no).price;
            }
        }

        /// <summary>
        /// 扫描商品时，根据查询条件生成where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>where表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateScanWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }

        /// <summary>
        /// 多商品选择时，根据查询条件生成where表达式
        /// </summary>
        /// <param name="dicQueryParams">查询条件集合</param>
        /// <returns>where表达式</returns>
        protected override List<Expression<Func<InnerItemInfo, bool>>> CreateSelectItemWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            return CreateBaseWhereExpr(dicQueryParams);
        }
        /// <summary>
        /// 根据dis_price信息补充appItems的pirce (进价)和 sale_price（零售价）
        /// </summary>
        /// <param name="items">单据详情行集合</param>
        /// <param name="stockNo">门店</param>
        /// <param name="queryParams">查询条件信息</param>
        /// <param name="curOperId">当前操作员</param>
        /// <param name="curBranchNo">当前机构</param>
        public override void CompletePriceInfo(List<PODetailDTO> items, string stockNo, Dictionary<string, object> queryParams, string curOperId, string curBranchNo)
        {
            // An empty or null list, or a missing operator id, skips every lookup and leaves all
            // rows unchanged.
            if (items == null || items.Count == 0 || string.IsNullOrEmpty(curOperId))
                return;
            // Duplicate item numbers are passed through as they are, and each row later takes the
            // first matching entry in each price list.
            List<string> itemNos = items.Select(p => p.item_no).ToList();
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            List<PriceDTO> priceLst = new List<PriceDTO>();
            List<PriceDTO> salePriceLst = new List<PriceDTO>();
            List<PriceDTO> costPriceList = new List<PriceDTO>();
            List<PriceDTON> pfPriceLst = new List<PriceDTON>();
            priceLst = GetValidPrice(stockNo, supplyNo, itemNos);
            try
            {
                // As in the single-item overload, a failure here is ignored and the base prices
                // stand.
                pfPriceLst = GetValidPriceAfterPF(stockNo, supplyNo, itemNos);
            }
            catch (Exception)
            {
            }
            salePriceLst = this.getItemPriceBase(itemNos, stockNo, "2");
            costPriceList = this.GetAvgCost(itemNos, stockNo);
            // Inside each row the PF price is applied after the base price so that it wins. Sale
            // and cost prices are set independently of both.
            items.ForEach(p =>
            {
                if (priceLst != null && priceLst.Count > 0)
                {
                    p.price = priceLst.First(s => s.item_no == p.item_no).price;
                }

                if (pfPriceLst != null && pfPriceLst.Count > 0)
                {
                    var price = pfPriceLst.First(s => s.item_no == p.item_no).price;
                    if (price.HasValue)
                        p.price = price;
                }

                if (salePriceLst != null && salePriceLst.Count > 0)
                {
                    p.sale_price = salePriceLst.First(s => s.item_no == p.item_no).price;
                }

                if (costPriceList != null && costPriceList.Count > 0)
                {
                    // The average cost from GetAvgCost lands in prior_cost_price. First throws if
                    // the list is non-empty but lacks this row's item_no.
                    p.prior_cost_price = costPriceList.First(s => s.item_no == p.item_no).price;
                }
            });
        }
    }
}
