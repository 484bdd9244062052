/*
 * Fills price and stock reference fields on a ReferenceInfoDTO, and builds filters for barcode
 * stock queries. The price method takes the purchase price from the valid prices for the branch
 * and supplier, and the sale price from the item base prices. It takes the price limits from the
 * item's supplier row, or falls back to the DTO's own low and high purchase prices. Both update
 * methods are marked Obsolete with error set, so direct calls to them do not compile.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 更新商品价格参考信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        [Obsolete("不建议使用该方法，请选用 UpdatePriceInfoForReferenceInfoWithoutBranchAndSupply 或 AsyncUpdatePriceInfoForReferenceInfoWithoutBranchAndSupply", true)]
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key yields an empty string, and that empty string is still used as a
            // filter value below.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");

            List<PriceDTO> validPrices = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            List<PriceDTO> prices = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            // Only rows with flag "S" for this item and this supplier match. The query is
            // enumerated twice, once by Any and then by First.
            var siInvoke = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no &&
                                                                   r.supcust_no == supplyNo &&
                                                                   r.supcust_flag == "S");

            // 参考进价
            if (validPrices.Any())
                obj.price = validPrices.First().price;
            // 参考售价
            if (prices.Any())
                obj.sale_price = prices.First().price;

            if (siInvoke.Any())
            {
                var siInfo = siInvoke.First();

                obj.bottom_price = siInfo.bottom_price;
                obj.top_price = siInfo.top_price;
                obj.last_price = siInfo.last_price;
            }
            else
            {
                // With no supplier row, a null low or high purchase price becomes 0, and
                // last_price keeps whatever value it already had.
                obj.bottom_price = obj.low_in_price??0.00m;
                obj.top_price = obj.high_in_price??0.00m;
            }
        }

        /// <summary>
        /// 更新商品库存量参考信息
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        [Obsolete("不建议使用该方法，请选用 UpdateStockInfoForReferenceInfoWithoutBranchAndSupply 或 AsyncUpdateStockInfoForReferenceInfoWithoutBranchAndSupply", true)]
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");

            // stock_qty is overwritten with the quantity for the given branch, which is an empty
            // string when no branchNo was passed.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        protected override List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            var where = new List<Expression<Func<t_im_barcode_stock, bool>>>();

            // The item filter is always added, so a missing itemNo filters on an empty item
            // number.
            var item_no = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            where.Add(e => e.item_no == item_no);

            var queryText = Convert.ToString(dicQueryParams.ContainsKey("query") ? dicQueryParams["query"] : "");
            // An empty or missing query adds no barcode filter.
            if (!string.IsNullOrEmpty(queryText)) where.Add(e => e.item_barcode.Contains(queryText));

            if (dicQueryParams.ContainsKey("checked"))
            {
                // Because false is the fallback, only a value read as true restricts the results
                // to barcodes with positive stock.
                var newChecked = SIConverter.TryBool(dicQueryParams["checked"], false);
                if (newChecked) where.Add(e => e.stock_qty > 0);
            }

            return where;
        }
    }
}
