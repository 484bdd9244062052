/*
 * Filters the item records found for an entered item number down to those allowed on a
 * direct-transfer inbound sheet, returning their count and setting msg when none qualify. A single
 * match is rejected if its status is not "1", it is obsolete (sale_flag "2"), or it is a component
 * of a combine_sta "4" item; its bundle or split flag chooses the later filter. With several
 * matches, such components are removed only when the TradeVersions setting is "A".
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        /// <summary>
        /// On every zero return validItems is an empty list and msg explains the rejection.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it reaches the not-found message.
            var inputItems = items ?? new List<InnerItemInfo>();

            // Stays null unless there are several matches under trade version "A", which makes the
            // exclusion step below do nothing.
            List<string> autoConvertItems = null;

            if (!inputItems.Any())
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            var hasValidCombine = false;//有效捆绑
            var hasValidSplit = false;//有效拆分
            if (inputItems.Count == 1)
            {
                var dto = inputItems.First();

                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许直调入库！", itemNo);
                    return 0;
                }

                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.combine_sta.Equals("1"))
                {
                    hasValidCombine = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    hasValidSplit = true;
                }
                //自动转货判断,只限于单条录入的时候
                ////商品信息
                var bi_list = Repository.t_bd_item_info;
                ////捆绑关系
                var com_rel = Repository.t_bd_item_combsplit;
                ////关联
                var list = from i in bi_list
                           join c in com_rel on i.item_no equals c.comb_item_no
                           where
                             i.combine_sta == "4"
                          && c.item_no == dto.item_no
                           select 1;
                // Any join row means this item is listed as a component of some combine_sta "4"
                // item.
                if (list.Any())
                {
                    msg = $"商品【{itemNo}】是自动转货成分商品，禁止发生直调入库业务！";
                    return 0;
                }


            }
            else
            {
                ////是否启用交易模板
                //单据录入都是自动转货的判断
                var c_tradevesion = sysSetSrv.GetSystemValByVarId("TradeVersions", null);
                // Any other value, including null, skips the component lookup.
                var isModuleA = c_tradevesion == "A";
                if (isModuleA)
                {
                    List<string> itemNos = inputItems.Select(e => e.item_no).ToList();
                    var bi_list = Repository.t_bd_item_info;
                    ////捆绑关系
                    var com_rel = Repository.t_bd_item_combsplit;
                    ////关联
                    var srList = from i in bi_list
                                 join c in com_rel on i.item_no equals c.comb_item_no
                                 where
                                   i.combine_sta == "4"
                                && itemNos.Contains(c.item_no)
                                 select c.item_no;
                    autoConvertItems = srList.ToList();
                }
            }

            // Both flags are set only on the single-match path, so several matches always take the
            // first filter.
            if (!hasValidCombine && !hasValidSplit)
            {
                validItems = inputItems.Where(e => e.sale_flag != "2" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            }
            else
            {
                // A single item with combine_sta "P" and sale_flag "1" passes the stock condition
                // through its flag and is kept, giving a return of 1.
                validItems = inputItems.Where(e => e.sale_flag != "2" && e.sale_flag != "3" && (e.item_stock == "1" || e.combine_sta == "1" || e.combine_sta == "P")).ToList(); //只要有一个有货，禁止是停购
            }
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // For matches A, B and C where B is a component, only A and C remain.
                validItems = validItems.Where(s => !autoConvertItems.Contains(s.item_no)).ToList();
            }
            if (validItems.Count == 0)
            {
                msg = $"没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

    }
}
