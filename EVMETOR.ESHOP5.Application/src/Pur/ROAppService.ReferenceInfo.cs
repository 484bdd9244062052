/*
 * Fills a purchase reference row with prices and builds the row filters for loading barcode stock
 * in this purchase service partial class. UpdatePriceInfoForReferenceInfo takes branch and
 * supplier from the query dictionary and sets the purchase price, sale price and supplier price
 * bounds. CreateLoadBarcodeStockWhereExpr returns a list of predicates over barcode stock rows;
 * the two methods share no state.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ISHOP4.BLL;
using System.Data.Entity.Infrastructure; 
using System.Data;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.PublicComponent;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string, so the lookups still run with an empty branch
            // or supplier instead of failing.
            var branchNo = Convert.ToString(queryParams.ContainsKey("branchNo") ? queryParams["branchNo"] : "");
            var supplyNo = Convert.ToString(queryParams.ContainsKey("supplyNo") ? queryParams["supplyNo"] : "");
            //采购单价
            List<PriceDTO> validPrice = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });  //进价 && 供应商
            //零售价
            var itemPrice = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            // The query over supplier-item rows flagged "S" is not run here; Any and First below
            // each run it.
            var supcustItems = this.Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == supplyNo && r.supcust_flag == "S");
            // When no valid price or retail price is found, the price fields keep whatever value
            // they already had.
            if (validPrice.Any())
            {
                obj.price = validPrice.First().price;
            }
            if (itemPrice.Any())
            {
                obj.sale_price = itemPrice.First().price;
            }
            if (supcustItems.Any())
            {
                // The first supplier-item row supplies the bounds and last price, and the early
                // return skips the fallback below.
                var model = supcustItems.First();
                obj.bottom_price = model.bottom_price;
                obj.top_price = model.top_price;
                obj.last_price = model.last_price;
                return;
            }
            // Without a supplier-item row, the bounds come from the item's own low and high
            // purchase prices, with null becoming 0, and last_price is left as it was.
            obj.bottom_price = obj.low_in_price ?? 0.00m;
            obj.top_price = obj.high_in_price ?? 0.00m;
        }


        protected override List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, Object> dicQueryParams)
        {
            var listWhere = new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // The item filter is always added, so a missing itemNo matches only rows whose item_no
            // is empty.
            var item_no = Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            listWhere.Add(e => e.item_no == item_no);
            var queryText = Convert.ToString(dicQueryParams.ContainsKey("query") ? dicQueryParams["query"] : "");
            if (!string.IsNullOrEmpty(queryText))
            {
                listWhere.Add(e => e.item_barcode.Contains(queryText));
            }
            if (dicQueryParams.ContainsKey("checked"))
            {
                // The positive-stock filter is added only when "checked" converts to true; a value
                // that cannot be converted counts as false.
                var check = SIConverter.TryBool(dicQueryParams["checked"], false);
                if (check)
                {
                    listWhere.Add(e => e.stock_qty > 0);
                }
            }

            return listWhere;
        }
    }
}
