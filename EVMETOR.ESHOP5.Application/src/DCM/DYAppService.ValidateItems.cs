/*
 * Checks a list of item records to see whether a branch may order them, returning how many items
 * pass and putting the passing ones in validItems. A single item is checked against rules in
 * order, and the first rule it fails sets msg and returns 0. Several items are only filtered. When
 * TradeVersions is "A", they are also checked against the item tables for auto-convert ingredients
 * and, unless the setting allows it, head-office stop-buy items. Every path ends with the same
 * filters, and msg gets a generic message when nothing passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.DCM;

using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.DCM
{
    #region 订要提交服务类

    /// <summary>
    ///请货提交服务类
    /// </summary>
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        #region 验证商品信息集合是否符合要货条件：在库商品、非自动转货组装品、非自动转货成份商品
        /// <summary>
        /// 验证商品信息集合是否符合要货条件：在库商品、非自动转货组装品、非自动转货成份商品
        /// </summary>
        /// <param name="items">商品集合</param>
        /// <param name="itemNo">商品</param>
        /// <param name="validItems">符合要求的商品</param>
        /// <param name="msg">出错信息</param>
        /// <returns>符合要求的商品数量</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            // Assigned first so the out parameter holds an empty list on every early return.
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, so it returns 0 with the "not found or invalid"
            // message.
            var dtos = items ?? new List<InnerItemInfo>();//商品信息
            List<string> autoConvertItems = null;
            // Read once and used only when TradeVersions is "A", to decide whether head-office
            // stop-buy items are blocked.
            var allowBranchDeliveryHsbuy = _dySetSrv.AllowBranchDeliveryHeaderSBuying();//是否允许门店连带总部商品停购商品发生要货
            List<string> stopBuyingItems = null;
            if (dtos.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            var isGroupMart = false;//组装品
            var isIngredient = false;//成份商品
            var isPromGroup = false;//促销品
            // The flags below are set only on this single-item path, so a multi-item list always
            // takes the first branch of the later filter.
            if (dtos.Count == 1)//单个要货
            {
                var dto = dtos.First();//商品信息
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "3")
                {
                    msg = string.Format("该商品【{0}】已经停购,禁止门店要货！", itemNo);
                    return 0;
                }
                if (dto.combine_sta.Equals("1"))
                {
                    isGroupMart = true;
                }
                if (dto.combine_sta.Equals("P"))
                {
                    isPromGroup = true;
                }
                // This checks the item master table by item number for sale_flag "3", separately
                // from the record passed in.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A" && !allowBranchDeliveryHsbuy)
                {
                    //判断是否为总部停购商品
                    var isHSStopBuying = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1).Any();
                    if (isHSStopBuying)
                    {
                        msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo);
                        return 0;
                    }
                }
                //组装品中含有DTO商品 当不允许管控库存时，要判断商品是否是成份商品

                var query = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(i => i.i.combine_sta == "4" && i.c.item_no == dto.item_no);
                var queryCount = query.Select(i => 1);

                if (queryCount.Any())
                {
                    if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A")
                    {
                        msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                    else
                    {
                        isIngredient = true;
                    }
                }

                // Outside version "A", a plain item must have item_stock "1", while composite,
                // promotional and ingredient items skip this check.
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") != "A" && !isGroupMart && !isPromGroup && !isIngredient)
                {
                    if (dto.item_stock != "1")
                    {
                        msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);
                        return 0;
                    }
                }
            }
            else if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                var itemNos = dtos.Select(e => e.item_no).ToList();
                // Entity Framework turns itemNos.Contains into an IN clause, so one query finds
                // which of these items are ingredients of "4" composites.
                var autos = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(i => i.i.combine_sta == "4" && itemNos.Contains(i.c.item_no));
                var items2 = autos.Select(i => i.c.item_no);
                autoConvertItems = items2.ToList();
                if (!allowBranchDeliveryHsbuy)
                {
                    //判断是否有总部停购商品
                    var hsStopItems = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no);
                    stopBuyingItems = hsStopItems.ToList();
                }
            }
            //非组装品、促销品、成份商品和非停购、非淘汰商品加入要发生业务的商品集合
            if (!isGroupMart && !isPromGroup && !isIngredient)
            {
                if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
                {
                    // Example: in version "A", for items X (normal), Y (an ingredient of a "4"
                    // composite) and Z (sale_flag "2"), this keeps X and Y, and the ingredient
                    // filter below removes Y, which returns 1.
                    validItems = dtos.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                }
                else
                {
                    validItems = dtos.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
            }
            else//只有为停购、淘汰的商品不加入要发生业务的商品集合
            {
                // This branch is reached only by a single composite, promotional or ingredient
                // item that has already passed the sale_flag checks.
                validItems = dtos.Where(e => e.sale_flag != "2").ToList();
            }
            if (autoConvertItems != null && autoConvertItems.Any())//过滤掉自动转货成份商品
            {
                validItems = validItems.Where(dto => !autoConvertItems.Contains(dto.item_no)).ToList();
            }
            if (stopBuyingItems != null && stopBuyingItems.Any())//过滤停购商品
            {
                validItems = validItems.Where(dto => !stopBuyingItems.Contains(dto.item_no)).ToList();
            }
            // This applies on every path, so a single item with combine_sta "1" that reached here
            // is removed and falls through to the generic message.
            validItems = validItems.Where(dto => dto.combine_sta != "1").ToList();//过滤自动转货的组装品 20180110
            //返回要发生业务的商品数量
            if (validItems.Count == 0)
            {
                // msg is set here only when the filters, not an earlier rule, remove every item.
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
        #endregion
    }
    #endregion
}
