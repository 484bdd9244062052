/*
 * Checks the item records found for an entered item number before they are used on a
 * direct-transfer-out sheet. ValidateItems returns how many records pass and fills validItems, or
 * returns 0 with a message in msg. GetValidItems is a separate, simpler filter on the same record
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO,
        BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// A single record is checked strictly and may be rejected outright. Multiple records are
        /// only filtered.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            List<InnerItemInfo> searchItems = items ?? new List<InnerItemInfo>();

            //注意：找到的商品有可能是自动转货成分商品！
            List<string> autoConvertItems = null;

            // A null items list is treated like an empty one here, so both give 0 with a not-found
            // message.
            if (searchItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            bool isComboItem = false;
            bool isSplitableItem = false;

            if (searchItems.Count == 1)
            {
                // 状态不是1的商品，禁止使用，否则前端就将这些状态1的商品记录给弄出来了
                var dto = searchItems.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调出库！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                // These two flags can only be set when there is a single record, so they decide
                // which filter is used below.
                if (dto.combine_sta.Equals("1"))
                {
                    isComboItem = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    isSplitableItem = true;
                }

                //检查商品是否是自动转货的成分商品
                var queryAutoConvert = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4" && c.item_no == dto.item_no
                            select 1;
                // A row here means the item is a component (c.item_no) of some item whose
                // combine_sta is "4". Such an item is refused outright.
                if (queryAutoConvert.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生直调出库业务！", itemNo);
                    return 0;
                }
            }
            else if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
            {
                //找出其中的自动转货成分商品
                var itemNos = searchItems.Select(e => e.item_no).ToList();
                // This runs only for several records when the TradeVersions system value is "A".
                // Otherwise autoConvertItems stays null and the removal step below is skipped.
                var queryAutoConvertItems = from i in Repository.t_bd_item_info
                            join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                            where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                            select c.item_no;
                autoConvertItems = queryAutoConvertItems.ToList();
            }

            // 分单模式：捆绑和可拆分商品都查出来
            if (!isComboItem && !isSplitableItem)
            {
                // Every multi-record lookup lands here. Example: records with combine_sta "1" and
                // "0", both with sale_flag "1", leave only the "0" record.
                validItems = searchItems.Where(e => e.sale_flag != "2"
                                                       && e.combine_sta != "1"
                                                       && e.combine_sta != "P"
                                               ).ToList();
            }
            else
            {
                // Only a single combo ("1") or splittable ("P") record reaches this branch. It
                // still drops out if its sale_flag is "3", which ends in the no-match message.
                validItems = searchItems.Where(e => e.sale_flag != "2"
                                                       && e.sale_flag != "3"
                                                       && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")
                                               ).ToList();
            }

            //如果有自动转换商品，要提取出来
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(i => !autoConvertItems.Contains(i.item_no)).ToList();
            }

            // Reaching an empty list here means the filters removed every record.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Keeps records whose sale_flag is not "2" and whose item_stock is "1".
            List<InnerItemInfo> validItems = items.Where(e => e.sale_flag != "2"
                                                            && e.item_stock == "1"
                                                            && (e.item_stock == "1" || e.combine_sta == "1")
                ).ToList();

            return validItems;
        }

    }
}
