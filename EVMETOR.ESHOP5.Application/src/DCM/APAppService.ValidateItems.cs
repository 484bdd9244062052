/*
 * Narrows the item records found for an item number to those usable on this sheet, returning their
 * count, or 0 with a message in msg. A single record is checked strictly and fails fast on the
 * first rule it breaks. Several records are filtered silently, and auto-convert components are
 * dropped only when TradeVersions is "A". Both paths end in one shared filter whose choice depends
 * on ct and op, which only the single-record path can set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// validItems is assigned on every path and is empty whenever 0 is returned; otherwise the
        /// return value equals validItems.Count.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();

            // A null list is treated as empty, so it takes the not-found branch instead of
            // throwing.
            var getItems = items ?? new List<InnerItemInfo>();
            //查询是否存在
            if (getItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // ct and op mark a single record with combine_sta "1" or "P"; with several records
            // they stay false, so the stricter filter below applies.
            bool ct = false;
            bool op = false;
            List<string> autoConvertItems = null;
            if (getItems.Count == 1)
            {
                InnerItemInfo dto = getItems.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                //查询是否淘汰
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.combine_sta.Equals("1"))
                {
                    ct = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    op = true;
                }

                // Joins each item to its combine/split rows, so an item is blocked when it is a
                // component of a parent whose combine_sta is "4".
                var autoConvert = from i in Repository.t_bd_item_info
                                  join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                  select new { i = i, c = c };
                autoConvert = autoConvert.Where(e => e.i.combine_sta == "4" && e.c.item_no == dto.item_no);
                // Projecting to a constant makes Any a pure existence test.
                var autoGroup = autoConvert.Select(e => 1);
                if (autoGroup.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                    return 0;
                }

                // Combination items ("1" or "P") are exempt from the stock-managed rule.
                if (!ct && !op && dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);
                    return 0;
                }
            }
            else
            {
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
                {
                    var itemNos = getItems.Select(e => e.item_no).ToList();
                    var autoConvert = from i in Repository.t_bd_item_info
                                      join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                      select new { i = i, c = c };
                    autoConvert = autoConvert.Where(e => e.i.combine_sta == "4" && itemNos.Contains(e.c.item_no));
                    autoConvertItems = autoConvert.Select(e => e.c.item_no).ToList();
                }
            }

            if (!ct && !op)
            {
                // Example: three records, one with item_stock "0" and one with combine_sta "P",
                // leave one valid item.
                validItems = getItems.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            }
            else
            {
                // This branch is reached only by a single combination record that already passed
                // the sale_flag check, so it is kept.
                validItems = getItems.Where(e => e.sale_flag != "2").ToList();
            }
            // Non-null only on the multi-record path when TradeVersions is "A".
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(m => !autoConvertItems.Contains(m.item_no)).ToList();
            }

            // Reached when every one of several records was filtered out.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

    }
}
