/*
 * Builds the reference info for one item: it loads stock and price data, finds the d_branch_no of
 * the DO sheet named by "VoucherNo", and fills in stock and price through the update methods. It
 * then takes the price from a linked combination item and finally zeroes any price fields the
 * operator has no grant for. UpdatePriceInfoForReferenceInfo reads the "dBranchNo" entry that
 * LoadReferenceInfo adds to queryParams.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override Domain.Common.Implement.ReferenceInfoDTO LoadReferenceInfo(string itemNo, string branchNo, string loginBranchNo, string operId, Dictionary<string, object> queryParams)
        {
            var itemService = new Domain.Common.Implement.POItemService();
            var refer = new Domain.Common.Implement.ReferenceInfoDTO();
            // The stock flag is true only when both settings equal "1"; an unset setting counts as
            // "0".
            if (SysSettingSrv.GetSystemValByVarId("Look_Other_Stock", "0") == "1" && SysSettingSrv.GetSystemValByVarId("LoadReferenceByStock", "0") == "1")
                refer = itemService.GetItemStockPrice(itemNo, branchNo, true);
            else
                refer = itemService.GetItemStockPrice(itemNo, branchNo, false);
            // queryParams must hold "VoucherNo"; otherwise the lookup throws.
            string doSheetNo = Convert.ToString(queryParams["VoucherNo"]);
            // Only the stored sheet_no is trimmed, so doSheetNo must already be free of padding to
            // match.
            var doMaster = Repository.t_im_sheet_master.FirstOrDefault(e => e.trans_no == "DO" && e.sheet_no.Trim() == doSheetNo);
            if (doMaster != null)
            {
                // Add throws if queryParams already holds "dBranchNo".
                queryParams.Add("dBranchNo", doMaster.d_branch_no.Trim());
            }
            IOperGrantService operService = new OperGrantService();
            List<PriceGrantType> priceGrants = operService.GetPriceRights(operId);
            UpdateStockInfoForReferenceInfo(refer, loginBranchNo, queryParams);
            // Runs after dBranchNo is added, so the scheme price lookup can use the DO branch.
            UpdatePriceInfoForReferenceInfo(refer, loginBranchNo, queryParams);

            var combiItem = Repository.t_bd_item_combsplit.Where(x => x.item_no == itemNo).FirstOrDefault();
            if (combiItem != null)
            {
                // Only a combination item with combine_sta "4" replaces the price, and it
                // overrides what the update calls set.
                var combitem = Repository.t_bd_item_info.Where(x => x.item_no == combiItem.comb_item_no && x.combine_sta == "4").FirstOrDefault();
                if (combitem != null)
                {
                    refer.price = combitem.price;
                }
            }

            // Masking runs last, so it also hides the sale_price filled by
            // UpdatePriceInfoForReferenceInfo.
            if (!priceGrants.Contains(PriceGrantType.进货价) &&
                    !priceGrants.Contains(PriceGrantType.全部权限))
                refer.sale_price = 0;
            if (!priceGrants.Contains(PriceGrantType.价格) &&
                !priceGrants.Contains(PriceGrantType.全部权限))
            {
                refer.price = 0;
                refer.top_price = 0;
                refer.bottom_price = 0;
                refer.last_price = 0;
            }
            return refer;
        }
        public override void UpdatePriceInfoForReferenceInfo(EVMETOR.ESHOP5.Domain.Common.Implement.ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // A missing key becomes an empty string and is passed on as is.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            var dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            List<PriceDTO> spPrice = GetSchemePrice(new List<string>() { obj.item_no }, dBranchNo, branchNo, loginBranchNo);
            var salePrice = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first returned entry is used, and an empty result leaves the field
            // unchanged.
            if (spPrice.Any())
                obj.scheme_price = spPrice.First().price;
            if (salePrice.Any())
                obj.sale_price = salePrice.First().price;
        }
    }
}
