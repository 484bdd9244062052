/*
 * Looks up items for wholesale and retail screens. Both public methods start from the filtered
 * query that GetItemsByBaseWhere builds, then narrow or reorder it and pass it to ToMItems, which
 * projects each row to MItemDTO and keeps the first N. MQueryItems adds supplier rules for
 * purchase orders, driven by two system settings. MQueryItemsOrOneItemBarcode first tries the
 * itemNo value as an exact barcode and returns only that item; otherwise it defers to MQueryItems
 * and records an error when nothing is found.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公用（包括物料等）
    /// </summary>
    public partial class CommonAppService : EVMETOR.ESHOP5.Application.Core.BaseAppService
    {
        /// <summary>
        /// 通用批发、零售 根据传入参数查询物料
        /// </summary>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        public virtual List<MItemDTO> MQueryItems(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            List<MItemDTO> lstItems = new List<MItemDTO>();

            IQueryable<t_bd_item_info> queryItems = null; //查询条件

            // The result size defaults to 20 when topNum is absent.
            int iTopNum = 20;
            if (dicQueryParams.ContainsKey("topNum"))
                iTopNum = System.Convert.ToInt32(dicQueryParams["topNum"]);

            string supNo = "";
            if (dicQueryParams.ContainsKey("supNo"))
                supNo = dicQueryParams["supNo"];

            string sTransNo = "";
            if (dicQueryParams.ContainsKey("transNo"))
                sTransNo = dicQueryParams["transNo"];

            string sItemNo = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? System.Convert.ToString(dicQueryParams["itemNo"]) : "");

            queryItems = GetItemsByBaseWhere(dicQueryParams, currentOperId, currentBranchNo);

            // Supplier rules apply only when supNo is non-blank and transNo is exactly "PO"; any
            // other transaction type ignores the supplier.
            if (!string.IsNullOrEmpty(supNo.Trim()) && sTransNo == "PO")
            {
                supNo = supNo.Trim();
                
                SysSettingService sysSettingService = new SysSettingService();
                string useFifo = sysSettingService.GetSystemValByVarId("get_items_first_bySupply", "1");
                bool isUseFifo = useFifo == "1";
                // With supitem_ctrl set to "1" (default "0"), only items whose main supplier
                // equals supNo are returned, so other suppliers' items are excluded.
                if(sysSettingService.GetSystemValByVarId("supitem_ctrl", "0") == "1")
                {
                    queryItems = queryItems.Where(i => i.main_supcust.Trim() == supNo);
                }
                else if(isUseFifo && string.IsNullOrEmpty(sItemNo))
                {
                    // Otherwise the items are only reordered. Matches sort as true, ahead of
                    // false, so the supplier's items come first, and only when no itemNo was
                    // given.
                    queryItems = queryItems.OrderByDescending(p => p.main_supcust.Trim() == supNo);
                }
            }

            var constryItems = queryItems;

            // Take runs after this ordering, so with topNum 20 the supplier's items fill those 20
            // slots before any others.
            return ToMItems(constryItems, iTopNum, lstItems);
        }

        /// <summary>
        /// 查询物料（MQueryItems），查询值是商品条码时只答条码所属的这一个商品；没有商品时置为业务错误
        /// </summary>
        public virtual ResultResponse<MItemDTO> MQueryItemsOrOneItemBarcode(Dictionary<string, dynamic> dicQueryParams, string currentOperId, string currentBranchNo)
        {
            var response = new ResultResponse<MItemDTO>();
            string sItemNo = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? System.Convert.ToString(dicQueryParams["itemNo"]) : "");

            // FirstOrDefault takes a single item_no even if a barcode is stored for several items.
            string barcodeItemNo = string.IsNullOrEmpty(sItemNo) ? null
                : Repository.t_bd_item_barcode.Where(b => b.item_barcode == sItemNo).Select(b => b.item_no).FirstOrDefault();
            if (barcodeItemNo != null)
            {
                // The parameters are copied so the caller's dictionary is left unchanged. Clearing
                // itemNo stops the base filter from matching the barcode text as an item number;
                // the query is then pinned to the barcode's item_no with a limit of 1.
                var byBarcode = new Dictionary<string, dynamic>(dicQueryParams);
                byBarcode["itemNo"] = "";
                response.Rows = ToMItems(GetItemsByBaseWhere(byBarcode, currentOperId, currentBranchNo).Where(i => i.item_no == barcodeItemNo), 1, new List<MItemDTO>());
            }
            else
            {
                response.Rows = MQueryItems(dicQueryParams, currentOperId, currentBranchNo);
            }
            // Total is the returned row count, so it is capped by the top-N limit.
            response.Total = response.Rows.Count;

            if (response.Total == 0)
            {
                response.SetError(sItemNo == "" ? "不存在相应的商品！" : string.Format("商品【{0}】不存在！", sItemNo));
            }
            return response;
        }

        private List<MItemDTO> ToMItems(IQueryable<t_bd_item_info> constryItems, int iTopNum, List<MItemDTO> lstItems)
        {
            // Projection and Take are part of the query and run when ToList executes it.
            var items = constryItems.Select(i => new MItemDTO()
            {
                item_no = i.item_no,
                item_name = i.item_name,
                item_subno = i.item_subno,
                item_size = i.item_size,
                item_rem = i.item_rem,
                item_supcust = i.item_supcust,
                sale_price = i.sale_price,
                product_area = i.product_area,
                price = i.price,
                package_ratio = i.package_ratio,
                purchase_spec = i.purchase_spec,
                stock_type = i.stock_type,
                purchase_tax = i.purchase_tax
            }).Take(iTopNum);

            var listItems = items.ToList();
            if (listItems != null && listItems.Count > 0)
            {
                // Results are appended to the caller's list, and the same instance is returned.
                lstItems.AddRange(listItems);
            }


            return lstItems;
        }
    }

}
