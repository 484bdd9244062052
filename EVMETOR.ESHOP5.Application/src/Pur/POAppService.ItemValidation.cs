/*
 * Decides which purchase-order items may be bought and turns looked-up items into item DTOs. An
 * item is kept only when status is "1", item_stock is "1", combine_sta is not "1" and sale_flag is
 * neither "2" (phased out) nor "3" (discontinued). The overrides apply these rules in four places:
 * as a query filter, as a grouped message over rejected rows, over a lookup result list, and over
 * one item. Rejections report the first failing rule, in the order status, stock or bundle, "3",
 * then "2". The getItemsEx overloads can fill custom property codes before conversion, and they
 * report a failed lookup through msg rather than throwing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region private methods

        /// <summary>
        /// When isProCodeOpen is set, the item's custom property codes are completed before
        /// conversion. A failure there is appended to msg as ";label:message", and conversion still
        /// goes ahead with whatever codes the item already holds. Every DTO produced is then passed
        /// through RefreshItemDTO.
        /// </summary>
        private void getItemsEx(ref List<POItemDTO> itemDTO, ref string msg, bool isProCodeOpen, DistinctInnerItemInfo item)
        {
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            itemDTO = Convert2ItemDTO2(item);
            itemDTO.ForEach(e =>
            {
                RefreshItemDTO(e);
            });
        }

        private void getItemsEx(ref List<POItemDTO> itemDTO, ref string msg, bool isProCodeOpen, List<DistinctInnerItemInfo> distItems)
        {
            // First throws on an empty list, so callers must pass at least one row.
            var item = distItems.First();

            // Only the first row is looked up, and its pro_code1 to pro_code6 are copied onto
            // every row, so all rows end up sharing one set of codes. If the lookup throws, the
            // copy is skipped and each row keeps its own codes.
            if (isProCodeOpen)
            {
                try
                {
                    CompleteProCodeName(item);
                    distItems.ForEach(p =>
                    {
                        p.pro_code1 = item.pro_code1;
                        p.pro_code2 = item.pro_code2;
                        p.pro_code3 = item.pro_code3;
                        p.pro_code4 = item.pro_code4;
                        p.pro_code5 = item.pro_code5;
                        p.pro_code6 = item.pro_code6;
                    });
                }
                catch (Exception ex)
                {
                    msg = string.Format("{0};{1}:{2}", msg, "获取商品自定义属性失败", ex.Message);
                }
            }

            itemDTO = Convert2ItemDTO2New(distItems);
            itemDTO.ForEach(e =>
            {
                RefreshItemDTO(e);
            });
        }

        #endregion
        /// <summary>
        /// Read from _poSetSrv on each access; no value is cached here.
        /// </summary>
        public int POValidDay
        {
            get
            {
                return _poSetSrv.POValidDay();
            }
        }


        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The composed Where clauses stay on the IQueryable, so filtering happens when the
            // caller enumerates the result.
            var qItems = items.Where(e => e.status == "1")
                              .Where(e => e.item_stock == "1" && e.combine_sta != "1")
                              .Where(e => e.sale_flag != "2" && e.sale_flag != "3")
                              .Where(e => e.combine_sta != "1");
            return qItems;
        }

        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            // Selects rows that fail at least one rule. Here a stock failure needs both item_stock
            // not "1" and combine_sta not "1". So a row with combine_sta "1", status "1" and a
            // sale_flag other than "2" or "3" appears neither in this set nor in the valid set.
            var qitems = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1")
                                    || e.sale_flag == "2" || e.sale_flag == "3");

            // ToList runs the query once, and the loop then works on the in-memory rows.
            List<InnerItemInfo> itemInfoes = qitems.ToList();
            // msg is always overwritten, never appended to. The method returns true whether or not
            // rows were rejected, so callers learn of rejections only from a non-empty msg.
            if (itemInfoes.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string notPurchasable = string.Empty;
                string notManagedInventory = string.Empty;
                string discontinued = string.Empty;
                string phasedOut = string.Empty;
                msg = string.Empty;
                // Each row lands only in the first group it fails, following the else-if order. A
                // group's header is added with its first row, and every item_no is followed by a
                // comma.
                foreach (var item in itemInfoes)
                {
                    if (item.status != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notPurchasable))
                        {
                            notPurchasable = "<br>不允许采购：";
                        }

                        notPurchasable += string.Format("{0},", item.item_no);
                    }
                    else if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(notManagedInventory))
                        {
                            notManagedInventory = "<br>不管理库存并且非捆绑商品：";
                        }

                        notManagedInventory += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(discontinued))
                        {
                            discontinued = "<br>已停购：";
                        }

                        discontinued += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(phasedOut))
                        {
                            phasedOut = "<br>已淘汰：";
                        }

                        phasedOut += string.Format("{0},", item.item_no);
                    }
                }
                // Groups are emitted in a fixed order regardless of row order, each with its
                // trailing comma cut and a full stop added. Example: rows A (status "0") and B
                // (sale_flag "3") give "<br>不允许采购：A。<br>已停购：B。".
                if (!string.IsNullOrWhiteSpace(notPurchasable))
                {
                    notPurchasable = notPurchasable.Substring(0, notPurchasable.Length - 1);
                    msg = string.Concat(msg, notPurchasable, "。");
                }
                if (!string.IsNullOrWhiteSpace(notManagedInventory))
                {
                    notManagedInventory = notManagedInventory.Substring(0, notManagedInventory.Length - 1);
                    msg = string.Concat(msg, notManagedInventory, "。");
                }
                if (!string.IsNullOrWhiteSpace(discontinued))
                {
                    discontinued = discontinued.Substring(0, discontinued.Length - 1);
                    msg = string.Concat(msg, discontinued, "。");
                }
                if (!string.IsNullOrWhiteSpace(phasedOut))
                {
                    phasedOut = phasedOut.Substring(0, phasedOut.Length - 1);
                    msg = string.Concat(msg, phasedOut, "。");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the number of usable rows and puts them in validItems, which is an empty list
        /// rather than null on every zero return. A null items list counts as empty.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // Only a lone row gets a specific reason. Its stock rule is stricter than in
            // GetInValidQueryableItems: a non-stock item or a bundle fails on its own.
            if (queryItems.Count == 1)
            {
                InnerItemInfo item = queryItems.First();
                //11-03-29 限制采购不可采
                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                else if (item.item_stock != "1" || item.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if ("3".Equals(item.sale_flag))
                {
                    msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", itemNo);
                    return 0;
                }
                else if ("2".Equals(item.sale_flag))
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            // This filter also drops combine_sta "P", which the single-row checks above let
            // through, so a lone "P" row reaches the generic message below. With several rows,
            // nothing records why individual rows were dropped.
            validItems = queryItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        /// <summary>
        /// Applies the single-row rules of ValidateItems to one distinct item, setting msg and
        /// returning false at the first failing rule. The "P" exclusion is not applied here.
        /// </summary>
        protected override bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许采购！", item.item_no);
                return false;
            }
            else if (item.item_stock != "1" || item.combine_sta == "1")
            {
                msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if ("3".Equals(item.sale_flag))
            {
                msg = string.Format("商品【{0}】已停购，禁止发生采购业务！", item.item_no);
                return false;
            }
            else if ("2".Equals(item.sale_flag))
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            if (string.Equals(item.combine_sta, "1"))
            {
                msg = string.Format("商品【{0}】为捆绑商品，禁止发生采购业务！", item.item_no);
                return false;
            }
            // msg is left untouched on success, so any earlier text in it remains.
            return true;
        }
    }
}
