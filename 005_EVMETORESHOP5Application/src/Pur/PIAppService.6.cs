using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity.Infrastructure;
using EVMETOR.ESHOP5.Application.Dto;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class PIAppService : PurchaseBusinessAppService<PIMasterDTO,PIDetailDTO,PIOrderDTO,PIItemDTO,
                                    BaseBarcodeQtyDTO,Entity.t_pm_sheet_master,Entity.t_pm_sheet_detail>
    {
        /// <summary>
        /// 获取有效的商品
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps only items that are not flagged "2" or "3" and whose combine_sta is neither
            // "1" nor "P". It does not look at status or item_stock, and "P" is dropped here but
            // not rejected by CheckItemIsValid.
            var updateItems = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            return updateItems;
        }
        /// <summary>
        /// 只有商品状态为1、不为捆绑商品、管理库存的商品才可以发生采购业务
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // Checks run in this order and the first failure sets msg and returns. A null status
            // or item_stock counts as "not 1" and is rejected.
            if ("1" != item.status)
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            if ("1" != item.item_stock || "1" == item.combine_sta)
            {
                msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            if ("3" == item.sale_flag) { 
                 msg = string.Format("商品【{0}】已停购，禁止发生采购业务！",item.item_no);
                 return false;
            }
            if ("2" == item.sale_flag) { 
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！",item.item_no);
                return false;
            }

            if (string.Equals(item.combine_sta, "1"))
            {
                msg = string.Format("商品【{0}】为捆绑商品，禁止发生采购业务！",item.item_no);
                return false;
            }
            return true;
        }

        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws if "supplyNo" is missing or not a string, unlike
            // UpdatePriceInfoForReferenceInfo, which falls back to "".
            string supplyNo = (string)queryParams["supplyNo"];
            var result = GetValidPrice(branchNo, supplyNo, itemNos);
            return result;
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // Throws if "loginBranchNo" is missing or not a string.
            string loginBranchNo = (string)queryParams["loginBranchNo"];
            
            var result = GetSchemePrice(itemNos,toBranchNo, fromBranchNo, loginBranchNo);
            return result;
        }
   
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key or a null value both give "".
            var branchNo = queryParams.ContainsKey("branchNo")?Convert.ToString(queryParams["branchNo"]):"";
            var supplyNo = queryParams.ContainsKey("supplyNo") ? Convert.ToString(queryParams["supplyNo"]) : "";
            var validPriceResult = GetValidPrice(branchNo, supplyNo, new List<string> { obj.item_no });
            var publicPriceResult = getItemPriceBase(new List<string> { obj.item_no }, loginBranchNo, "2");
            var r = Repository.t_bd_supcust_item.Where(e => e.item_no == obj.item_no && e.supcust_no == supplyNo && e.supcust_flag == "S");
            // price and sale_price are overwritten only when a match exists, so otherwise obj
            // keeps its incoming values.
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
                obj.bottom_price = obj.low_in_price ?? 0.00m;
                obj.top_price = obj.high_in_price ?? 0.00m;
            }
        }
        public override void UpdateStockInfoForReferenceInfo(Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
             obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

    }
}
