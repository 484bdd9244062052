/*
 * Lists voucher numbers a branch may see and pages them in memory, exposes sheet settings read
 * from _mdSetSrv, and overrides the base service's item rules. Items count as usable only when
 * stock-managed (item_stock "1") and not retired (sale_flag "2"). Some checks also reject bundled
 * items (combine_sta "1"). The query-level overrides return composed queries, while the list-level
 * overrides filter lists already loaded. Validation results come back as counts or flags, with a
 * user-facing message passed out by ref or out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService :
        BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master,
            t_im_sheet_detail>
    {
        public List<MDVoucherNoDTO> QuerySheetNoListForDY(String tradeType, String curBranchNo, bool isArea,
                    String areaNo, String query, int? pageIndex, int? pageSize, out int total)
        {
            total = 0;
            //如果是总部业务，则取配置

            if (curBranchNo == "0000")
            {
                if (isArea)
                {
                    // The granted branch list is fetched for HQ "0000" within areaNo, and both
                    // sources are then matched against it with Contains.
                    IOperGrantService OperGrantSrv = new OperGrantService();
                    var branchNoList = OperGrantSrv.GetGrantBranch(string.Empty, "0000", isArea, areaNo).GrantBranchNoList();
                    return PageList(imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no))
                        .Union(imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no))).ToList(), pageIndex, pageSize, out total);

                }
                // When the DcmInOut setting is on, HQ sees every voucher from both sources without
                // any branch filter.
                if (DcmInOut)
                {
                    return PageList(imVoucherNoPQueryable(query).Union(imVoucherNoIQueryable(query)).ToList(), pageIndex, pageSize, out total);
                }
                else
                {
                    return PageList(imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo)).ToList(), pageIndex, pageSize, out total);
                }

            }
            {
                // Non-HQ branches reach this block regardless of isArea or DcmInOut.
                return PageList(imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo).Union(imVoucherNoIQueryable(query).Where(t => t.branch_no == curBranchNo)).ToList(), pageIndex, pageSize, out total);
            }
        }

        /// <summary>
        /// Pages are 1-based, and a pageIndex of 0 or below is clamped to the first page. For
        /// example, pageIndex 3 with pageSize 20 skips 40 and takes 20. If either value is missing
        /// or the size is 0 or less, the whole list is returned. In every case total is the unpaged
        /// count.
        /// </summary>
        private static List<MDVoucherNoDTO> PageList(List<MDVoucherNoDTO> list, int? pageIndex, int? pageSize, out int total)
        {
            total = list.Count;
            if (pageIndex.HasValue && pageSize.HasValue && pageSize.Value > 0)
            {
                return list.Skip(Math.Max(pageIndex.Value - 1, 0) * pageSize.Value).Take(pageSize.Value).ToList();
            }
            return list;
        }

        /// <summary>
        /// These settings are read from _mdSetSrv on each access; nothing is cached in this class.
        /// </summary>
        public bool TransApprArea => _mdSetSrv.TransApprArea();
        public bool TransApprHQ => _mdSetSrv.TransApprHQ();

        public bool DcmInOut => _mdSetSrv.DcmInOut();
        public bool DcmFastIn => _mdSetSrv.DcmFastIn();
        public bool NoPriceWarning => _mdSetSrv.NoPriceWarning();



        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            IQueryable<InnerItemInfo> queryableItems = items;
            // Returns a still-unexecuted query keeping only stock-managed, non-retired,
            // non-bundled items.
            queryableItems = queryableItems.Where(e => e.item_stock == "1").Where(e => e.sale_flag != "2")
                .Where(e => e.combine_sta != "1");
            return queryableItems;
        }

        /// <summary>
        /// Runs the invalid-item query and builds an HTML-fragment message grouping item numbers by
        /// reason. The method returns true whether or not invalid items were found. Callers must
        /// read msg, which is empty when nothing is invalid.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {

            IQueryable<InnerItemInfo> queryableItems = items;
            queryableItems = queryableItems.Where(e => (e.item_stock != "1") || (e.sale_flag == "2"));

            var invalidItems = queryableItems.ToList();
            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                var item_no_size = string.Empty;
                var item_no_stock = string.Empty;
                var item_no_subhq = string.Empty;
                var item_no_sale_flag = string.Empty;
                msg = string.Empty;
                foreach (var item in invalidItems)
                {
                    // The stock check wins, so an item that is both unstocked and retired is
                    // listed only under the stock heading.
                    if (item.item_stock != "1")
                    {
                        // The heading is written once, before the first number in its group, and
                        // each number is followed by a comma.
                        if (String.IsNullOrWhiteSpace(item_no_stock)) item_no_stock = "<br>不管理库存：";
                        item_no_stock += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (String.IsNullOrWhiteSpace(item_no_sale_flag)) item_no_sale_flag = "<br>已淘汰：";
                        item_no_sale_flag += string.Format("{0},", item.item_no);
                    }
                }
                if (!string.IsNullOrWhiteSpace(item_no_size))
                {
                    item_no_size = item_no_size.Substring(0, item_no_size.Length - 1);
                    msg += item_no_size + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_no_stock))
                {
                    // This drops the trailing comma before the full stop is appended, e.g.
                    // "...：A1,B2," becomes "...：A1,B2。".
                    item_no_stock = item_no_stock.Substring(0, item_no_stock.Length - 1);
                    msg += item_no_stock + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_no_subhq))
                {
                    item_no_subhq = item_no_subhq.Substring(0, item_no_subhq.Length - 1);
                    msg += item_no_subhq + "。";
                }
                if (!string.IsNullOrWhiteSpace(item_no_sale_flag))
                {
                    item_no_sale_flag = item_no_sale_flag.Substring(0, item_no_sale_flag.Length - 1);
                    msg += item_no_sale_flag + "。";
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the number of usable items, or 0 with msg set. A single match is checked in
        /// order: status must be "1", then it must be stocked or bundled, not retired, and not
        /// bundled. With several matches those per-item checks are skipped and the list is only
        /// filtered. For example, three matches with one retired return 2.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it yields the "not found" message instead of
            // throwing.
            var queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            if (queryItems.Count == 1)
            {
                InnerItemInfo item = queryItems.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调出库！", itemNo);
                    return 0;
                }
                else if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                else if (item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】是捆绑商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
            }

            // A single item that passed the checks above is still filtered here. With multiple
            // matches, combine_sta is not considered.
            validItems = queryItems.Where(e => (e.sale_flag != "2") && (e.item_stock == "1")).ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;

        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // The third clause is already satisfied whenever item_stock is "1". The result is
            // therefore stock-managed, non-retired items.
            var validItems = items.Where(
              e => (e.sale_flag != "2") && (e.item_stock == "1") && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }
        /// <summary>
        /// Uses the same check order as the single-item path of ValidateItems, but with
        /// purchasing-worded messages. Unlike that path, it lets bundled items through. It stops at
        /// the first failing rule, so msg names only one reason.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" && item.combine_sta != "1")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }
            return true;
        }

        protected override MDItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // spec and tax come from the purchase-side fields, and cost_price comes from avg_cost
            // rather than a stored cost field.
            var itemDto = new MDItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return itemDto;
        }
    }
}
