/*
 * Supports purchase scanning in the PI service. It maps an item number through
 * t_bd_item_combsplit, and it turns a scanned barcode into a priced PIDetailDTO. GetScanDetail
 * resolves the barcode to an item number and runs it through ValidItemSup, an item lookup with or
 * without places, an optional type filter and ValidateItems. The chosen item is then priced and
 * converted. Results are reported as Constant.OpResult codes, with the reason placed in msg or
 * err. CheckOverOrderIn compares a sheet's barcode quantities against the purchase order named by
 * voucher_no.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO,
          t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 将组合款取成拆分款
        /// </summary>
        /// <param name="itemNo"></param>
        /// <returns></returns>
        public string ItemConvert(string itemNo)
        {
            // Falls back to the input number, so an item with no matching split row, or whose
            // comb_item_no item lacks combine_sta "4", comes back unchanged.
            var reault = itemNo;
            // Joins item info on comb_item_no, so the result is the comb_item_no of a split row
            // whose item_no is the input; when several match, the first one the query returns is
            // used.
            var splitList = (from i in Repository.t_bd_item_info
                             join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                             where i.combine_sta == "4" && c.item_no == itemNo
                             select i.item_no).ToList();
            if (splitList.Any())
            {
                reault = splitList.First();
            }
            return reault;
        }

        public override int GetScanDetail(string stockNo,
            string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams,
            string curOperId, string curBranchNo, out PIDetailDTO detailDTO, ref string msg)
        {

            detailDTO = null;


            // The scanned code must exist as a barcode row with a non-empty item_no; otherwise msg
            // names the code and Fail is returned with detailDTO still null.
            var barcode = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);

            if (barcode == null || string.IsNullOrEmpty(barcode.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                return (Int32)Constant.OpResult.Fail;
            }

            var itemNo = barcode.item_no;

            var itemNos = new List<string>() { itemNo };

            // Each optional query key yields an empty string when absent; a non-empty requirePlace
            // selects the place-aware lookup below, and a non-empty discount later overwrites
            // num1.
            var requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? Convert.ToString(dicQueryParams["requirePlace"]) : "");

            var customer = Convert.ToString(dicQueryParams.ContainsKey("discount") ? Convert.ToString(dicQueryParams["discount"]) : "");

            //是否过滤商品类型
            var filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ?
                Convert.ToString(dicQueryParams["filterItemNoType"]) : "");

            //验证基本信息
            if (this.ValidItemSup(itemNo, curOperId, dicQueryParams, ref msg) == (Int32)Constant.OpResult.Fail) return (Int32)Constant.OpResult.Fail;

            List<InnerItemInfo> itemObjs = new List<InnerItemInfo>();

            if (string.IsNullOrEmpty(requirePlace))
            {
                itemObjs = this.GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }
            else
            {
                itemObjs = this.GetItemsWithPlacesForPublic(stockNo, curOperId, itemNos, itemBarcode);
            }

            //过滤款号为订单款号但是在订单中并没有订购数量，直接过滤款号为订单款号的商品
            if (itemObjs.Count() > 0 && !string.IsNullOrEmpty(filterItemNoType))
            {
                // Drops rows whose last_flag_new equals the filter value; if that removes every
                // row, the scan fails and msg carries the type description.
                itemObjs = itemObjs.Where(c => c.last_flag_new != filterItemNoType).ToList();
                if (itemObjs.Count == 0)
                {
                    var discountItemNoName = this.GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemBarcode + "】属于【" + discountItemNoName + "】,不允许" + discountItemNoName + "发生业务！";
                    return (Int32)Constant.OpResult.Fail;
                }

            }

            List<InnerItemInfo> distinctItems = null;
            var validRes = this.ValidateItems(itemObjs, itemNo, out distinctItems, ref msg);
            //验证商品信息
            if (validRes == (Int32)Constant.OpResult.Fail) return (Int32)Constant.OpResult.Fail;
            //取一个对象
            var tItem = this.GetFirstItem(itemNo, distinctItems);

            if (tItem != null)
            {
                // Items with combine_sta "1" are refused for purchasing even though they passed
                // the earlier validation.
                if (string.Equals(tItem.combine_sta, "1"))
                {
                    msg = string.Format("款号【{0}】类型为捆绑商品,不允许发生采购业务！", tItem.item_no);
                    return (Int32)Constant.OpResult.Fail;
                }

                //补全单据获取的单价的方法
                CompletePriceInfo(tItem, stockNo, dicQueryParams, curOperId, curBranchNo);

                //补全类型说明
                CompleteProCodeName(tItem);

                if (!string.IsNullOrEmpty(customer))
                {
                    // Convert.ToDecimal throws on a string that does not parse as a number under
                    // the current culture.
                    tItem.num1 = Convert.ToDecimal(customer);
                }

                detailDTO = Convert2TDetailDTO(tItem, itemBarcode);
                // count is stored as given, including null, before the totals are recomputed.
                detailDTO.real_qty = count;

                //计算价格合计
                RefreshScanDetailDTO(detailDTO);
                return (Int32)Constant.OpResult.SUCCESS;
            }
            // Reached when GetFirstItem finds no item among the validated rows.
            msg = "商品【" + itemNo + "】不存在！";
            return (Int32)Constant.OpResult.Fail;
        }

        protected override bool CheckOverOrderIn(PIMasterDTO mstDTO, List<t_im_sheet_barcode_qty> barcodeDetails, ref string err)
        {
            // Only sheets linked to an order through voucher_no are checked; without one the
            // method returns true and clears err.
            if (!string.IsNullOrEmpty(mstDTO.voucher_no))
            {
                var orderBarcodeList = Repository.t_im_sheet_barcode_qty
                    .Where(t => t.sheet_no == mstDTO.voucher_no).ToList();
                if (orderBarcodeList == null || orderBarcodeList.Count < 1)
                {
                    // An order with no barcode rows is treated as an error rather than as nothing
                    // to compare.
                    err = string.Format("采购订单[{0}]存在异常！", mstDTO.voucher_no);
                    return false;
                }

                foreach (var tmpObj in barcodeDetails)
                {
                    var oBarcode = orderBarcodeList.Where(a => a.item_barcode == tmpObj.item_barcode).FirstOrDefault();
                    if (oBarcode != null)
                    {
                        if (!(tmpObj.qty > oBarcode.qty && tmpObj.qty != null && oBarcode.qty != null))
                            continue;
                    }

                    // Reached both for an excess and for a barcode absent from the order, so one
                    // message covers both cases.
                    err = string.Format("单据明细中款号[{0}]的子码[{1}]的数量超过采购订单子码数量！", tmpObj.item_no, tmpObj.item_barcode);
                    return false;
                }
            }

            err = string.Empty;
            return true;
        }
    }
}
