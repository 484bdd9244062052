using EvmetorBusinessException;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Core.BusinessException;
using JALVINO.Mall.Utility;
using Quartz;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Common.Dtos;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Pur.Impl;
using EVMETOR.ESHOP5.Entity.Pur;
using EVMETOR.ESHOP5.BusinessSetting.Domain.Contracts;
using EVMETOR.ESHOP5.Domain.Contract;
using EVMETOR.ESHOP5.Entity.WmsEnums;
using EVMETOR.ESHOP5.Entity.SetEnums;
using EVMETOR.ESHOP5.Entity.Enum;
using EVMETOR.ESHOP5.Entity.ReportEnum;
using EVMETOR.ESHOP5.Entity.PurEnum;
using EVMETOR.ESHOP5.Entity.BaseEnum;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        private void getItemsEx(ref List<PIItemDTO> itemDTO, ref string msg, bool isProCodeOpen, List<DistinctInnerItemInfo> distItems)
        {
            // distItems must hold at least one entry, because First() throws on an empty list. The
            // first entry supplies the custom attributes for the whole list.
            var firstItem = distItems.First();

            if (isProCodeOpen)
            {

                try
                {
                    CompleteProCodeName(firstItem);
                    // The attribute values are resolved once, on the first entry, and then copied
                    // to every entry. This code assumes all entries share one set of attribute
                    // values.
                    distItems.ForEach(p =>
                    {
                        p.pro_code1 = firstItem.pro_code1;
                        p.pro_code2 = firstItem.pro_code2;
                        p.pro_code3 = firstItem.pro_code3;
                        p.pro_code4 = firstItem.pro_code4;
                        p.pro_code5 = firstItem.pro_code5;
                        p.pro_code6 = firstItem.pro_code6;
                    });
                }
                catch (Exception ex)
                {

                    // A lookup failure does not stop the conversion. It is added to msg as
                    // "previous;prefix:error", so an empty msg yields a leading ';'. If the lookup
                    // fails, the other entries keep their own pro_code values.
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }

            }
            itemDTO = Convert2ItemDTO2New(distItems);
            itemDTO.ForEach(e => RefreshItemDTO(e));
        }
        protected List<PIItemDTO> Convert2ItemDTO2New(List<DistinctInnerItemInfo> items)
        {
            // Input order is preserved. The purchase spec feeds both spec and purchase_spec, the
            // purchase tax becomes tax, and the average cost becomes cost_price.
            var dtoList = items.Select(item => new PIItemDTO
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_brand = item.item_brand,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname,
                item_clsno = item.item_clsno,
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
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                purchase_spec = item.purchase_spec,
                item_barcode = item.item_barcode,
                color_id = item.color_id,
                color_name = item.color_name,
                size_id = item.size_id,
                item_picture = item.item_picture,
                size_name = item.size_name,
                fabric_no = item.fabric_no,
                lining_no = item.lining_no,
                fabric_name = item.fabric_name,
                lining_name = item.lining_name,
                package_ratio = item.package_ratio

            }).ToList();
            return dtoList;
        }

        private void getItemsEx(ref List<PIItemDTO> itemDTO, ref string msg, bool isProCodeOpen, DistinctInnerItemInfo firstItem)
        {
            // Only the single given item gets its attribute names completed. A failure is appended
            // to msg and conversion continues.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(firstItem);
                }
                catch (Exception ex)
                {

                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }

            }
            itemDTO = Convert2ItemDTO2(firstItem);
            itemDTO.ForEach(e => RefreshItemDTO(e));
        }

        protected override Expression<Func<t_pm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            // A null or empty sort key returns null, which leaves the ordering to the caller.
            Expression<Func<t_pm_sheet_master, object>> orderByExpression = null;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        orderByExpression = e => e.sheet_no;
                        break;
                    case "order_status":
                        orderByExpression = e => e.order_status;
                        break;
                    case "work_date":
                        orderByExpression = e => new { e.work_date };
                        break;
                    case "supply_name":
                        // Sorting by supply name actually orders by the supplier code, not by its
                        // name.
                        orderByExpression = e => e.supcust_no;
                        break;
                    case "memo":
                        orderByExpression = e => e.memo;
                        break;
                    // Any unknown key falls back to sheet number ordering.
                    default:
                        orderByExpression = e => e.sheet_no;
                        break;
                }
            }
            return orderByExpression;
        }

        /// <summary>
        /// Each setting below is read from _poSetSrv on every access. Nothing is cached in this
        /// service.
        /// </summary>
        public int PayValidDay
        {
            get
            {
                return _poSetSrv.PayValidDay();
            }
        }

        public bool UseMainSupply
        {
            get
            {
                return _poSetSrv.UseMainSupply();
            }
        }

        public bool PromptInPriceLargerCost
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerCost();
            }
        }

        public bool PromptInPriceLargerInfoIn
        {
            get
            {
                return _poSetSrv.PromptInPriceLargerInfoIn();
            }
        }

        public bool MustOrder
        {
            get
            {
                return _poSetSrv.MustOrder();
            }
        }

        public bool PromptPayAfterApprove
        {
            get
            {
                return _poSetSrv.PromptPayAfterApprove();
            }
        }

        public bool AutoCalcPrice
        {
            get
            {
                return _poSetSrv.AutoCalcPrice();
            }
        }

        public bool PiZero
        {
            get
            {
                return _poSetSrv.PiZero();
            }
        }

        public bool PiUpdateInPrice
        {
            get
            {
                return _poSetSrv.PiUpdateInPrice();
            }
        }
        public bool PiUpdateSupply
        {
            get
            {
                return _poSetSrv.PiUpdateSupply();
            }
        }
        public bool InOnlyOne
        {
            get
            {
                return _poSetSrv.InOnlyOne();
            }
        }
        public bool PiQtyLimitByOrder
        {
            get
            {
                return _poSetSrv.PiQtyLimitByOrder();
            }
        }
        public bool BranchInOutByCenter
        {
            get
            {
                return _poSetSrv.BranchInOutByCenter();
            }
        }
        public string PosPrintLeftPad
        {
            get
            {
                return _poSetSrv.PosPrintLeftPad();
            }
        }
        public bool OverNotIn
        {
            get
            {
                return _poSetSrv.OverNotIn();
            }
        }
        public bool IgnoreItemBatch
        {
            get
            {
                return _poSetSrv.IgnoreItemBatch();
            }
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Purchasable products must be active, stock-managed, not bundled, and have a sale
            // flag other than discontinued ("2") or stopped ("3").
            return items
                .Where(e => e.status == "1")
                .Where(e => e.item_stock == "1" && e.combine_sta != "1")
                .Where(e => e.sale_flag != "2" && e.sale_flag != "3")
                .Where(e => e.combine_sta != "1");
        }


        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // An item is reported if it is not active, if it neither manages stock nor is bundled,
            // or if it is discontinued or stopped. A bundled item whose stock is unmanaged is not
            // listed here.
            var itemList = items
                .Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2" || e.sale_flag == "3")
                .ToList();
            // With nothing rejected, msg is cleared and true is returned.
            if (itemList.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }
            var notAllowed = string.Empty;
            var nonManStock = string.Empty;
            var stopped = string.Empty;
            var discontinued = string.Empty;
            msg = string.Empty;
            // Each item is listed only under the first reason it matches, checked in this order:
            // not allowed, unmanaged stock, stopped ("3"), discontinued ("2").
            foreach (var item in itemList)
            {
                if (item.status != "1")
                {
                    if (string.IsNullOrWhiteSpace(notAllowed))
                    {
                        notAllowed = "<br>不允许采购：";
                    }
                    notAllowed += string.Format("{0},", item.item_no);
                }
                else
                  if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(nonManStock))
                    {
                        nonManStock = "<br>不管理库存并且非捆绑商品：";
                    }
                    nonManStock += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "3")
                {
                    if (string.IsNullOrWhiteSpace(stopped))
                    {
                        stopped = "<br>已停购：";
                    }
                    stopped += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(discontinued))
                    {
                        discontinued = "<br>已淘汰：";
                    }
                    discontinued += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(notAllowed))
            {
                // This drops the trailing comma, so ":A01,B02," becomes ":A01,B02".
                notAllowed = notAllowed.Substring(0, notAllowed.Length - 1);
                msg += notAllowed + "。";
            }
            if (!string.IsNullOrWhiteSpace(nonManStock))
            {
                nonManStock = nonManStock.Substring(0, nonManStock.Length - 1);
                msg = msg + nonManStock + "。";
            }
            if (!string.IsNullOrWhiteSpace(stopped))
            {
                stopped = stopped.Substring(0, stopped.Length - 1);
                msg = msg + stopped + "。";
            }
            if (!string.IsNullOrWhiteSpace(discontinued))
            {
                discontinued = discontinued.Substring(0, discontinued.Length - 1);
                msg = msg + discontinued + "。";
            }
            // The method always returns true. Callers tell whether anything was rejected only by
            // checking whether msg is empty.
            return true;
        }

        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so a missing product gets the "does not exist or is
            // invalid" message.
            var dataSource = items ?? new List<InnerItemInfo>();

            if (dataSource.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // Only a single matching record gets a per-reason message, using the same order as the
            // rejection report. With several records, no message is built until the filter below
            // leaves nothing.
            if (dataSource.Count == 1)
            {
                var item = dataSource.First();
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else
                    if (item.item_stock != "1" || item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "3")
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (string.Equals(item.combine_sta, "1"))
                {
                    msg = string.Format("商品【{0}】为捆绑商品，不允许采购！", itemNo);
                    return 0;
                }

            }
            // Status is not tested here, so for several records only the sale flag, the stock
            // setting and the bundle state decide. Bundle state "P" is excluded as well as "1".
            validItems = dataSource.Where(e =>
                e.sale_flag != "2" &&
                e.sale_flag != "3" &&
                e.item_stock == "1" &&
                e.combine_sta != "1" &&
                e.combine_sta != "P"
            ).ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            // The return value is the number of usable records. It is 0 on any rejection, and msg
            // is then set.
            return validItems.Count;
        }
    }
}
