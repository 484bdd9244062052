/*
 * Screens purchase items for the DO sheet service, using item status, sale flag, supplier flag and
 * combo settings. Both methods build the same list of component item numbers from combos whose
 * parent item has combine_sta "4". The list is loaded into memory so the later filter can match
 * against it. One method narrows a query to usable items. The other collects the unusable ones
 * into a grouped message.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using System;
    using System.Data.Entity;
    using System.Linq;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Common;
    using EVMETOR.ESHOP5.Entity;

    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns the query still unexecuted. Only the component lookup runs against the database
        /// here.
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Drops items whose status is "0", whose sale_flag is "2" or whose combine_sta is "1".
            var _items = items.Where(e => e.status != "0").Where(e => e.sale_flag != "2").Where(e => e.combine_sta != "1");

            // Joins each item to the combsplit rows where it is the combo, keeping parents with
            // combine_sta "4". It then takes the component item numbers from those rows.
            var itemList = base.Repository.t_bd_item_info
                    .Join(base.Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(h => h.i.combine_sta == "4")
                    .Select(h => h.c.item_no)
                    .ToList();

            // Excludes any item that appears as a component of such a combo. When the list is
            // empty, nothing is removed.
            _items = _items.Where(e => !itemList.Contains(e.item_no));

            return _items;
        }

        /// <summary>
        /// Always returns true. Callers learn about problem items only through msg, which stays
        /// empty when every item passes.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            var itemList = base.Repository.t_bd_item_info
                .Join(base.Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                .Where(h => h.i.combine_sta == "4")
                .Select(h => h.c.item_no)
                .ToList();

            // An item counts as invalid if it meets any one of four conditions: status "0",
            // supplier flag "C", sale_flag "2", or membership in the component list.
            var _items = items.Where(e => e.status == "0" || e.item_sup_flag == "C" || e.sale_flag == "2" || itemList.Contains(e.item_no));

            var inValidItems = _items.ToList();
            if (inValidItems.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string tipsNo = string.Empty;
            string comboTransItem = string.Empty;
            string youngBusinessItem = string.Empty;
            string saleFlagItem = string.Empty;
            msg = string.Empty;
            // Each item goes into only the first group it matches, checked in the order status,
            // supplier flag, sale flag, then component. For example, an item with status "0" and
            // sale_flag "2" is listed only in the first group.
            foreach (InnerItemInfo item in inValidItems)
            {
                if (item.status == "0")
                {
                    if (string.IsNullOrWhiteSpace(tipsNo))
                    {
                        tipsNo = "<br>不允许采购：";
                    }

                    tipsNo += string.Format("{0},", item.item_no);
                    continue;
                }
                else if (item.item_sup_flag == "C")//联营
                {
                    if (string.IsNullOrWhiteSpace(youngBusinessItem))
                    {
                        youngBusinessItem = "<br>联营的商品：";
                    }
                    youngBusinessItem += string.Format("{0},", item.item_no);
                    continue;
                }
                else if (item.sale_flag == "2")//已淘汰
                {
                    if (string.IsNullOrWhiteSpace(saleFlagItem))
                    {
                        saleFlagItem = "<br>已淘汰：";
                    }

                    saleFlagItem += string.Format("{0},", item.item_no);
                    continue;
                }
                else
                {
                    // Reaching this branch means the item matched only through the component list.
                    if (string.IsNullOrWhiteSpace(comboTransItem))
                    {
                        comboTransItem = "<br>自动转换的成分商品：";
                    }

                    comboTransItem += string.Format("{0},", item.item_no);
                    continue;
                }
            };

            // Groups are appended as status, component, supplier flag, then sale flag. This order
            // differs from the order in which items are classified.
            if (!string.IsNullOrWhiteSpace(tipsNo))
            {
                // Removes the trailing comma. For example, with items A and B the group holds the
                // heading plus "A,B,", which becomes "A,B" followed by the full stop.
                tipsNo = tipsNo.Substring(0, tipsNo.Length - 1);
                msg += tipsNo + "。";
            }

            if (!string.IsNullOrWhiteSpace(comboTransItem))
            {
                comboTransItem = comboTransItem.Substring(0, comboTransItem.Length - 1);
                msg += comboTransItem + "。";
            }

            if (!string.IsNullOrWhiteSpace(youngBusinessItem))
            {
                youngBusinessItem = youngBusinessItem.Substring(0, youngBusinessItem.Length - 1);
                msg += youngBusinessItem + "。";
            }

            if (!string.IsNullOrWhiteSpace(saleFlagItem))
            {
                saleFlagItem = saleFlagItem.Substring(0, saleFlagItem.Length - 1);
                msg += saleFlagItem + "。";
            }

            return true;
        }
    }
}
