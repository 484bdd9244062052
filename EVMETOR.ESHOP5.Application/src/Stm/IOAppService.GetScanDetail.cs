/*
 * Resolves a scanned or typed item code into one sheet detail row for a stock location. A code
 * that starts with the configured fresh-produce prefix is parsed first, which may swap in a
 * different item code and yields weight and amount values. The item is then looked up, with or
 * without place checks, filtered by type and status, priced, and turned into a detail DTO that
 * becomes the current selection. Returns 1 with the DTO set, or 0 with a message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO,IODetailDTO,IOOrderDTO,IOItemDTO,BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        public override int GetScanDetail(string stockNo, string itemNo, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out IODetailDTO detailDTO, ref string msg)
        {
            detailDTO = null;
            string fre_pluhead = sysSetSrv.GetSystemValByVarId("pos_plu_freshno", "22");
            string newitemNo = "";
            Boolean isFreel = false;
            Boolean isFreeN = false;
            Decimal weight = 0;
            Decimal totalAmt = 0;
            // itemNo must not be null here, or StartsWith throws.
            if (!string.IsNullOrEmpty(fre_pluhead) && itemNo.StartsWith(fre_pluhead))
            {
                FreshItemParse(fre_pluhead, itemNo.Trim(), ref newitemNo, ref isFreel, ref isFreeN, ref weight, ref totalAmt);
                // The code is replaced only when the parse sets isFreel, but the weight and
                // isFreeN flag are still carried to FreshDeatil below.
                if (isFreel)
                {
                    itemNo = newitemNo;
                }
            }
            List<string> itemNoList = new List<string>() { itemNo };
            //对于第三方平台下单,需要做 “启用地点及紧急缺货” 判断
            string requirePlace = dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "";
            string discount = dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "";
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var items = new List<InnerItemInfo>();
            // A non-empty requirePlace parameter switches to the lookup that also checks places.
            if (string.IsNullOrEmpty(requirePlace))
            {
                items = GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNoList, itemNo);
            }
            else
            {
                items = GetItemsWithPlacesForPublic(stockNo, curOperId, itemNoList, itemNo);
            }
            // The type filter runs only when exactly one item matched, and it is a substring test:
            // filter "12" rejects combine_sta "1", "2" and "12".
            if (items.Count() == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                items = items.Where(p => !(filterItemNoType.Contains(p.combine_sta))).ToList();
                if (items.Count == 0)
                {
                    var itemTypeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + itemTypeDesc + "】,不允许" + itemTypeDesc + "发生业务！";
                    return 0;
                }
            }
            //对商品进行过滤验证,item_sta,gift_sta
            List<InnerItemInfo> qualifyItems;
            // A 0 result ends the call with the message the validator set.
            int result = ValidateItems(items, itemNo, out qualifyItems, ref msg);
            if (result==0) {
                return 0;
            }

            DistinctInnerItemInfo firstItem = GetFirstItem(itemNo, qualifyItems);
            if (firstItem != null)
            {
                CompletePriceInfo(firstItem, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(firstItem);
                if (!string.IsNullOrEmpty(discount))
                {
                    // Runs after CompletePriceInfo so the passed discount overrides num1;
                    // non-numeric text makes Convert.ToDecimal throw.
                    firstItem.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(firstItem, itemNo);
                detailDTO.real_qty = count;
                // Applies the parsed fresh-code data to the detail after the quantity is set.
                FreshDeatil(detailDTO, isFreel, weight, isFreeN);
                // 更新当前选品明细
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNo + "】不存在！";
                return 0;
            }

        }
    }
}
