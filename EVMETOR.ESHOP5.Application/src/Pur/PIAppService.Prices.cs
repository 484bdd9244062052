/*
 * Resolves purchase-related prices for a purchase sheet service. Two public methods read branch
 * and supplier values from a query-parameter dictionary and pass them to shared price lookups. The
 * override fills one reference row with its valid purchase price, base sale price and
 * supplier-item price limits, using only the first result of each lookup.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO,PIDetailDTO,PIOrderDTO,PIItemDTO,
                                    BaseBarcodeQtyDTO,Entity.t_pm_sheet_master,Entity.t_pm_sheet_detail>
    {

        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws if "supplyNo" is missing, unlike UpdatePriceInfoForReferenceInfo, which
            // falls back to "".
            string supplyNo = Convert.ToString(queryParams["supplyNo"]);
            var result = GetValidPrice(branchNo, supplyNo, itemNos);
            return result;
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The cast throws if the key is absent or holds a non-string value.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            
            // Argument order differs from this method's own: item numbers come first, then
            // destination, source and login branch.
            var result = GetSchemePrice(itemNos,toBranchNo, fromBranchNo, loginBranchNo);
            return result;
        }
   
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // Missing keys fall back to an empty string, so the lookups below still run rather
            // than throwing.
            var branchNo = queryParams.ContainsKey("branchNo")?Convert.ToString(queryParams["branchNo"]):"";
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var validPriceResult = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            var publicPriceResult = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            var r = Repository.t_bd_supcust_item.Where(e => e.item_no == obj.item_no && e.supcust_no == supplyNo && e.supcust_flag == "S");
            // With no valid price found, obj.price keeps whatever value it came in with.
            if (validPriceResult.Any()) { 
                obj.price = validPriceResult.First().price;
            }
            if (publicPriceResult.Any())
            {
                obj.sale_price = publicPriceResult.First().price;
            }
            if (r.Any())
            {
                var itemRelation = r.First();
                obj.bottom_price = itemRelation.bottom_price;
                obj.top_price = itemRelation.top_price;
                obj.last_price = itemRelation.last_price;
            }
            else {
                // Without a matching supplier-item row, the limits come from the row's own low and
                // high in-price, each defaulting to 0 when null, and last_price is left unchanged.
                obj.bottom_price = obj.low_in_price ?? 0.00m;
                obj.top_price = obj.high_in_price ?? 0.00m;
            }
        }

    }
}
