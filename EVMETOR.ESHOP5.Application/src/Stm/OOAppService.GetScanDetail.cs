/*
 * Turns a scanned sub-item barcode into one detail line for an OO sheet. The barcode is mapped to
 * an item number, and candidate items are loaded with or without location data depending on the
 * "requirePlace" query parameter. The candidates are then optionally filtered by item type and
 * validated. The first validated item gets its price and pro code and name filled in, plus an
 * optional discount in num1, before conversion to a detail DTO that carries the scanned count. The
 * method returns 1 with detailDTO set, or 0 with msg explaining why.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class OOAppService : BaseFSBusinessAppService<OOMasterDTO, OODetailDTO, OOOrderDTO, OOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        public override int GetScanDetail(string stockNo, string itemBarcode, decimal? count,
            Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, out OODetailDTO detailDTO, ref string msg)
        {
            // The out parameter is cleared first, so the early returns further down leave
            // detailDTO null.
            detailDTO = null;
            //自出产品与使用数量挂接关联，因此OO来源只存在子品码这一种扫描方式
            //子商品条码对应的商品
            t_bd_item_barcode itemBar = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            // A barcode with no row, or with a blank item_no, fails at once with 0.
            if (itemBar == null || string.IsNullOrEmpty(itemBar.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return 0;
            }
            var itemNoTemp = itemBar.item_no;
            string itemNo = itemNoTemp;

            List<string> itemNos = new List<string>() { itemNo };

            // An absent key becomes an empty string, which sends the lookup below down the path
            // without places.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");
            //自出金额
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");

            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");

            List<InnerItemInfo> itemsDTOTemp = new List<InnerItemInfo>();
            if (string.IsNullOrEmpty(requirePlace))
            {
                itemsDTOTemp = GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }
            else
            {
                itemsDTOTemp = GetItemsWithPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }
            // The type filter applies only when exactly one candidate was found. If that item's
            // type differs, the scan is refused.
            if (itemsDTOTemp.Count() == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                itemsDTOTemp = itemsDTOTemp.Where(t => t.item_no_type == filterItemNoType).ToList();
                if (itemsDTOTemp.Count == 0)
                {
                    string typeDesc = GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemNo + "】属于【" + typeDesc + "】,不允许" + typeDesc + "发生业务！";
                    return 0;
                }
            }
            List<InnerItemInfo> itemsDTO = null;
            // A 0 from ValidateItems ends the scan. The validated list comes back through
            // itemsDTO.
            int validateItemResult = ValidateItems(itemsDTOTemp, itemNo, out itemsDTO, ref msg);
            if (validateItemResult == 0)
            {
                return 0;
            }

            InnerItemInfo itemTemp = GetFirstItem(itemNo, itemsDTO);
            if (itemTemp != null)
            {
                CompletePriceInfo(itemTemp, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(itemTemp);
                if (!string.IsNullOrEmpty(discount)) //自出物料优惠金额
                {
                    // The discount text must be a decimal; any other non-empty text makes
                    // Convert.ToDecimal throw.
                    itemTemp.num1 = Convert.ToDecimal(discount);
                }
                detailDTO = Convert2TDetailDTO(itemTemp, itemBarcode);
                // The scanned count, which may be null, is written as real_qty.
                detailDTO.real_qty = count;
                /*补充返回结果*/
                RefreshScanDetailDTO(detailDTO);

                return 1;
            }
            else
            {
                msg = "商品【" + itemBarcode + "】不存在！";
            }
            return 0;
        }

    }
}
