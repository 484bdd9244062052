/*
 * Decides which items matched for an item code may be used on a stock-adjustment sheet, setting
 * msg and returning a result code on failure, or returning the number of usable items. With
 * exactly one match it checks the rules in order and reports the first broken one with its own
 * message. With several matches it filters silently, and it drops auto-convert components only
 * when the TradeVersions system value is "A".
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppService : BaseBusinessAppService<JOMasterDTO, JODetailDTO, JOOrderDTO, JOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// 重写商品校验逻辑
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // A null list is treated as empty, so it ends in the ItemNoNull branch below.
            var itemModel = items ?? new List<InnerItemInfo>();
            validItems = new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (itemModel.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return (int)ResultCodeEnum.ItemNoNull;
            }

            if (itemModel.Count == 1)
            {
                var dto = itemModel.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return (int)ResultCodeEnum.ItemNotAllowed;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return (int)ResultCodeEnum.ItemNotAllowed;
                }
                // The bundle message applies only to items without stock management. An item with
                // item_stock "1" and combine_sta "1" passes every single-item check but is removed
                // at the common filter, so it gets the generic "no matching items" message.
                if (dto.item_stock != "1" && dto.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                    return (int)ResultCodeEnum.AutoConvertItem;
                }

                // Checks whether this item is a component of any combination item whose
                // combine_sta is "4". It selects a constant with Any, so only existence is tested.
                var bindItem = (from i in Repository.t_bd_item_info
                                join c in Repository.t_bd_item_combsplit
                                    on i.item_no equals c.comb_item_no
                                where i.combine_sta == "4" && c.item_no == dto.item_no
                                select 1).Any();
                if (bindItem)
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return (int)ResultCodeEnum.AutoConvertItem;
                }
                if (dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return (int)ResultCodeEnum.AutoConvertItem;
                }
            }
            else
            {
                // For any other TradeVersions value, autoConvertItems stays null and the exclusion
                // step is skipped.
                if( sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    var itemNos = itemModel.Select(e => e.item_no).ToList();
                    autoConvertItems = (from i in Repository.t_bd_item_info
                                        join c in Repository.t_bd_item_combsplit
                                            on i.item_no equals c.comb_item_no
                                        where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                                        select c.item_no).ToList();
                }
            }
            // This applies the same status, sale, stock and bundle rules as the single-item path
            // in one predicate.
            validItems = itemModel.Where(e => e.status == "1" && e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return (int)ResultCodeEnum.ItemNoNull;
            }
            // For example, three matches where one has sale_flag "2" returns 2.
            return validItems.Count;
        }

    }
}
