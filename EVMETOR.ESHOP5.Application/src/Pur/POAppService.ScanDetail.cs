/*
 * Turns a scanned sub-barcode into a purchase sheet detail row, and compares and copies detail
 * rows when a sheet is edited. GetScanDetail maps the barcode to an item number and checks it
 * against the operator and query parameters. It then looks items up with or without storage
 * places, filters and validates them, and fills in prices and names before converting the result
 * to a DTO. The method returns 1 on success; 0, -1, -22 or -14002 mean failure, with the reason in
 * msg. CheckSheetDetailChange decides whether a row differs, and CreateUpdateDetail writes the new
 * values onto the original row.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using Newtonsoft.Json;
using System.Data;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain;
using System.Linq.Expressions;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购
    /// </summary>
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 供公共处调用的函数

        public override int GetScanDetail(string stockNo, string itemBarcode, decimal? count, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo, out PODetailDTO detailDTO, ref string msg)
        {
            #region conv itemNo

            //子码
            t_bd_item_barcode itemBarcodeObj = Repository.t_bd_item_barcode.FirstOrDefault(t => t.item_barcode == itemBarcode);
            // The lookup needs both a barcode row and a non-empty item_no; either one missing ends
            // the call with -1 before any parameter is read.
            if (itemBarcodeObj == null || string.IsNullOrEmpty(itemBarcodeObj.item_no))
            {
                msg = string.Format("扫描的子码【{0}】不存在！", itemBarcode);
                detailDTO = null;
                return -1;
            }
            //款条码
            string itemNoConv = itemBarcodeObj.item_no;
            //款号(待选)
            List<string> itemNoList = new List<string>() { itemNoConv };

            #endregion

            // A missing key becomes an empty string, which later means "not requested". A null
            // dicQueryParams would throw here.
            string requirePlace = Convert.ToString(dicQueryParams.ContainsKey("requirePlace") ? dicQueryParams["requirePlace"] : "");
            string discount = Convert.ToString(dicQueryParams.ContainsKey("discount") ? dicQueryParams["discount"] : "");
            //筛选仓位类型
            string filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") ? dicQueryParams["filterItemNoType"] : "");
            // A result of 0 from the supplier check stops with -22; msg is passed by ref so that
            // check can supply the reason.
            if (ValidItemSup(itemNoConv, curOperId,  dicQueryParams, ref msg) == 0)
            {
                detailDTO = null;
                return -22;
            }

            #region 商品信息
            List<InnerItemInfo> infoList = new List<InnerItemInfo>();
            //若请求仓位不为空，那么先查有仓位，对查到的记录再查无仓
            //这样有仓的可以优先录单

            if (string.IsNullOrEmpty(requirePlace))
            {
                // With no requirePlace, the lookup ignores storage places; otherwise the
                // place-aware lookup is used.
                infoList = GetItemsWithNoPlacesForPublic(stockNo, curOperId, itemNoList, itemBarcode);
            }
            else
            {
                infoList = GetItemsWithPlacesForPublic(stockNo, curOperId, itemNoList, itemBarcode);
            }
            //只有一个商品才做筛选,一个时筛选时查不到
            if (infoList.Count() == 1 && !string.IsNullOrEmpty(filterItemNoType))
            {
                infoList = infoList.Where((item) => { return item.ItemNoType == filterItemNoType; }).ToList();
                if (infoList.Count == 0)
                {

                    var itemNoTypeDesc = this.GetItemNoTypeDesc(filterItemNoType);
                    msg = "该商品【" + itemBarcode + "】属于【" + itemNoTypeDesc + "】,不允许" + itemNoTypeDesc + "发生业务！";
                    detailDTO = null;
                    return -14002;
                }
            }

            List<InnerItemInfo> filterInfoList = null;
            var conProv = ValidateItems(infoList, itemNoConv, out filterInfoList, ref msg);
            // When ValidateItems returns 0 the method returns 0; msg is expected to have been set
            // by that call.
            if (conProv == 0)
            {
                detailDTO = null;
                return 0;
            }

            //商品信息                
            var detail4BarcodeByItemNo = GetFirstItem(itemNoConv, filterInfoList);

            #endregion

            if (detail4BarcodeByItemNo != null)
            {

                // Items with combine_sta "1" are bundles and are rejected with 0 even though they
                // were found.
                if (string.Equals(detail4BarcodeByItemNo.combine_sta, "1"))
                {
                    detailDTO = null;
                    msg = "款号【" + detail4BarcodeByItemNo.item_no + "】类型为捆绑商品,不允许发生采购业务！";
                    return 0;
                }
                CompletePriceInfo(detail4BarcodeByItemNo, stockNo, dicQueryParams, curOperId, curBranchNo);
                CompleteProCodeName(detail4BarcodeByItemNo);
                if (!string.IsNullOrEmpty(discount))
                {
                    // A non-numeric discount makes Convert.ToDecimal throw; "0.9" stores 0.9 in
                    // num1 and replaces the num1 value that may have been set by the price lookup
                    // above.
                    detail4BarcodeByItemNo.num1 = Convert.ToDecimal(discount);
                }

                detailDTO = Convert2TDetailDTO(detail4BarcodeByItemNo, itemBarcode);
                // real_qty is taken from the scanned count after conversion, so it may be null
                // when no count was passed.
                detailDTO.real_qty = count;

                //刷新商品明细，用于操作开窗
                RefreshScanDetailDTO(detailDTO);
                return 1;
            }
            else
            {
                msg = "商品【" + itemNoConv + "】不存在！";
                detailDTO = null;
                return 0;
            }

        }


        /// <summary>
        /// 比较两个单据明细
        /// </summary>
        /// <param name="originModel"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override bool CheckSheetDetailChange(t_pm_sheet_detail originModel, t_pm_sheet_detail model)
        {
            // Returns true at the first field that differs. Only item_no, valid_price, real_qty
            // and memo are checked, so a row whose only change is sub_amt counts as unchanged.
            if (originModel.item_no != model.item_no)
            {
                return true;
            }
            //如果有其他特殊的比较，比如明细还有备注等相关信息，都可以在下面添加
            if (originModel.valid_price != model.valid_price)
            {
                return true;
            }
            if (originModel.real_qty != model.real_qty)
            {
                return true;
            }
            if (originModel.memo != model.memo)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// 从新单和原单创建修改过的单据明细对象
        /// </summary>
        /// <param name="originModel"></param>
        /// <param name="model"></param>
        /// <returns></returns>
        protected override t_pm_sheet_detail CreateUpdateDetail(t_pm_sheet_detail originModel, t_pm_sheet_detail model)

        {
            // The original entity is changed in place and returned, so the caller gets the same
            // tracked instance with the new values, including sub_amt.
            originModel.item_no = model.item_no;
            originModel.valid_price = model.valid_price;
            originModel.real_qty = model.real_qty;
            originModel.sub_amt = model.sub_amt;
            originModel.memo = model.memo;
            return originModel;
        }

        #endregion
    }
}
