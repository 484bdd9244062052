/*
 * Fills a reference-info record in place with one item's purchase price, sale price and supplier
 * price bounds, using the branch and supplier numbers taken from the query parameters.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.Common;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Data.SqlClient;
using System.Linq.Expressions;


using System.Dynamic;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Changes obj directly and returns nothing, so any field without a matching lookup result
        /// keeps the value it came in with.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string, which is then passed unchanged to the price
            // lookup and the supplier filter.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";

            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";


            var prices = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });

            // Sale prices are looked up for the login branch, not the branchNo from the query
            // parameters.
            var sale_prices = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");

            // The Where is deferred, so the query runs when Any and First are called below.
            var itemReferences = Repository.t_bd_supcust_item.Where(r => r.item_no == obj.item_no && r.supcust_no == supplyNo && r.supcust_flag == "S");

            // Only the first returned price is used; if none comes back, obj.price is left as it
            // was.
            if (prices.Any()) obj.price = prices.First().price;

            if (sale_prices.Any()) obj.sale_price = sale_prices.First().price;

            if (itemReferences.Any())
            {
                // If several supplier rows match, the first one is taken, with no ordering
                // applied.
                var itemReference = itemReferences.First();
                obj.bottom_price = itemReference.bottom_price;
                obj.top_price = itemReference.top_price;
                obj.last_price = itemReference.last_price;
            }
            else
            {
                // With no supplier row, the bounds fall back to the item's low and high in-prices,
                // using 0 when either is null, and last_price is left untouched.
                obj.bottom_price = obj.low_in_price ?? 0.00M;
                obj.top_price = obj.high_in_price ?? 0.00M;
            }

        }
    }
}
