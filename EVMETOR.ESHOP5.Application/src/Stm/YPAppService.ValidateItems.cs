/*
 * Checks stock-count items against status, stock and combine flags and builds the item DTOs shown
 * for them. ValidateItems filters a group of item rows. When flags fail, or when it gets more than
 * one row, it queries the repository for t_bd_item_combsplit links whose combined item has
 * combine_sta "4", and the links found decide which rows survive. CheckItemIsValid applies the
 * flag checks to one distinct item without that query. Convert2ItemDTO2 pairs one distinct item
 * with its matching rows, copying item-level fields from the item and barcode, color and size from
 * each row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        /// <summary>
        /// 验证并返回有效的items
        /// </summary>
        /// <param name="items">必须是属同一商品款式的商品信息数组</param>
        /// <param name="itemNo">仅在items不存在或者不属款号时用于输出消息</param>
        /// <param name="validItems">验证后的有效items</param>
        /// <param name="msg">验证失败消息</param>
        /// <returns>验证有效</returns>
        protected int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Assigned first so the out parameter holds an empty list on every early return.
            validItems = new List<InnerItemInfo>();

            // A null list is treated as empty, so it gets the not-found message built from itemNo.
            List<InnerItemInfo> _items = items ?? new List<InnerItemInfo>();
            // Stays null unless a link query runs; the null check further down then picks the flag
            // filter instead.
            List<string> autoConvert = null;
            if (_items.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            if (_items.Count == 1)
            {
                InnerItemInfo item = _items.First();

                if (item.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许预盘！", itemNo);
                    return 0;
                }

                // The item passes when item_stock is "1" or combine_sta is "1" or "P". Otherwise
                // it is kept only if the link query finds a row for its item_no.
                if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
                {
                    //只管理虚库存商品，此商品有捆绑商品表示，则允许
                    var habing = from cs in base.Repository.t_bd_item_combsplit
                                 join i in base.Repository.t_bd_item_info on cs.comb_item_no equals i.item_no
                                 where i.combine_sta == "4"
                                 where cs.item_no == item.item_no
                                 select cs.item_no;
                    autoConvert = habing.ToList();

                    if (!autoConvert.Any())
                    {
                        // Both branches return 0; combine_sta "P" only changes the message
                        // wording.
                        if (item.combine_sta != "P")
                        {
                            msg = string.Format("商品【{0}】不管理库存并且非捆绑商品和自动转货成分商品，禁止发生盘点业务！", itemNo);
                            return 0;
                        }
                        else
                        {
                            msg = string.Format("商品【{0}】不管理库存并且非捆绑商品且也非自动加工商品和自动转货成分商品，禁止发生盘点业务！", itemNo);
                            return 0;
                        }
                    }
                }
                else if (item.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                // With several rows, no per-row status check is made; only the link query runs,
                // over all their item numbers.
                List<string> lstItemNo = _items.Select(e => e.item_no).ToList();
                //自动加工商品资料
                var hab = from cs in base.Repository.t_bd_item_combsplit
                          join i in base.Repository.t_bd_item_info on cs.comb_item_no equals i.item_no
                          where i.combine_sta == "4"
                          where lstItemNo.Contains(cs.item_no)
                          select cs.item_no;
                autoConvert = hab.ToList();
            }

            // When any link exists, only rows whose item_no is in the link list are kept, whatever
            // their flags. For example, rows A with item_stock "1" and B with a link give links
            // [B], so validItems is [B] and A is dropped.
            if (autoConvert != null && autoConvert.Any())
            {
                validItems = _items.Where(m => autoConvert.Contains(m.item_no)).ToList();
            }
            else
            {
                // Without links, rows with sale_flag "2" are dropped, and a row survives only if
                // item_stock is "1" or combine_sta is "1" or "P".
                validItems = _items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta =="P")).ToList();
            }

            // The multi-row path can end here with nothing kept, for example when no row passes
            // the flag filter.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }


            // The result is a count: 0 means failure with msg set, and any positive number is the
            // number of rows kept.
            return validItems.Count;
        }

        /// <summary>
        /// 检查item是否有效
        /// </summary>
        /// <param name="item">商品</param>
        /// <param name="msg">消息</param>
        /// <returns>有效</returns>
        protected bool CheckItemIsValid(DistinctInnerItemInfo item, ref string msg)
        {
            // The checks run in order and the first failure sets msg and returns false. msg is
            // left unchanged when all checks pass.
            if (item.status != "1")
            {
                msg = string.Format("商品【{0}】不允许预盘！", item.item_no);
                return false;
            }

            if (item.item_stock != "1" && item.combine_sta != "1" && item.combine_sta != "P")
            {
                msg = string.Format("商品【{0}】不管理库存并且非捆绑商品，禁止发生盘点业务！", item.item_no);
                return false;
            }

            if (item.sale_flag == "2")
            {
                msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", item.item_no);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns one DTO per row in items that shares the item's item_no. Other rows in the list
        /// are ignored.
        /// </summary>
        protected virtual List<YPItemDTO> Convert2ItemDTO2(DistinctInnerItemInfo item, List<InnerItemInfo> items)
        {
            List<YPItemDTO> dtos = new List<YPItemDTO>();

            // With no rows at all, the one-argument overload builds the DTOs from the item alone.
            if (items== null || items.Count <= 0)
            {
                //连接不存在款式，则只取款式
                return Convert2ItemDTO2(item);
            }

            List<InnerItemInfo> its = items == null ? null : items.Where(m => m.item_no == item.item_no).ToList();

            // Rows may exist for other items only; that case falls back to the same overload.
            if (its == null || its.Count <= 0)
            {
                //连接不存在款式，则只取款式
                return Convert2ItemDTO2(item);
            }

            // Two matching rows, such as two color/size variants, give two DTOs with the same
            // item-level fields but different barcode, color and size values.
            foreach (InnerItemInfo it in its)
            {
                dtos.Add(new YPItemDTO()
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_rem = item.item_rem,
                    item_supcust = item.item_supcust,
                    item_subno = item.item_subno,
                    item_size = item.item_size,
                    unit_no = item.unit_no,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    stock_type = item.stock_type,
                    stock_qty = item.stock_qty,

                    item_barcode = it.item_barcode,
                    color_id = it.color_id,
                    color_name = it.color_name,
                    size_id = it.size_id,
                    size_name = it.size_name,

                    item_picture = item.item_picture,
                    item_brandname = item.item_brandname,
                    item_clsname = item.item_clsname,
                    lining_no = item.lining_no,
                    lining_name = item.lining_name,
                    fabric_no = item.fabric_no,
                    fabric_name = item.fabric_name
                });
            }

            return dtos;
        }
    }
}
