/*
 * Checks the items matched for a code before warehouse in/out business and returns how many remain
 * usable, with a message when none do. A single match goes through the checks one by one and
 * reports the first rule it breaks. Several matches are filtered without a message, and
 * auto-convert components are dropped only when the TradeVersions setting is "A". GetValidItems
 * applies a separate, looser filter.
 */
#region
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

#endregion

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品出入库业务接口
    /// </summary>
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        #region 重载通用的虚方法
        /// <summary>
        /// 验证商品信息列表
        /// </summary>
        /// <param name="items">商品信息列表</param>
        /// <param name="itemNo">商品商品</param>
        /// <param name="validItems">有效的商品信息列表</param>
        /// <param name="msg">消息</param>
        /// <returns>有效商品信息条数</returns>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo,
            out List<InnerItemInfo> validItems, ref string msg)
        {
            // An out parameter must be assigned before any return, so every early exit hands back
            // an empty list.
            validItems = new List<InnerItemInfo>();
            // A null list is handled like an empty one and gets the "does not exist or is invalid"
            // message.
            var itemList = items ?? new List<InnerItemInfo>();
            List<string> autoConvertItems = null;
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            // The checks run in this order: status, retired sale_flag, bundle, auto-convert
            // component, then stock management. An item that passes them all falls through to the
            // shared filter below, which keeps it.
            if (itemList.Count == 1)
            {
                var dto = itemList.First();
                if (dto.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许发生仓库业务！", itemNo);
                    return 0;
                }
                if (dto.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }
                if (dto.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】是捆绑商品，禁止发生转仓业务！", itemNo);
                    return 0;
                }
                #region //2014/1/3 需求：禁止将自动转货成分商品发生转仓业务

                // This matches combsplit rows whose combined item has combine_sta "4" and whose
                // component is this item. Any match rejects the item.
                var qry = from i in Repository.t_bd_item_info
                          join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                          where i.combine_sta == "4" && c.item_no == dto.item_no
                          select 1;
                if (qry.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生转仓业务！", itemNo);
                    return 0;
                }
                #endregion

                #region //2014/5/30 需求：用户反馈不管理库存的商品禁止发生出入库业务
                if (dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生转仓业务！", itemNo);
                    return 0;
                }
                #endregion

            }
            else
            {
                //获取有效的商品
                var tradeVersions = sysSetSrv.GetSystemValByVarId("TradeVersions");
                // For any other value autoConvertItems stays null, so the exclusion step further
                // down is skipped.
                if (tradeVersions == "A")
                {
                    #region //2014/1/3 需求：禁止将自动转货成分商品发生转仓业务

                    // Collecting the item numbers first lets one query find every auto-convert
                    // component in the list.
                    var itemNos = itemList.Select(e => e.item_no).ToList();
                    var q2 = from i in Repository.t_bd_item_info
                             join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                             where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                             select c.item_no;
                    autoConvertItems = q2.ToList();

                    #endregion
                }


            }
            //过滤已淘汰\不管理库存的 商品 2014/1/3 增加过滤捆绑商品
            validItems = itemList.Where(e => e.status == "1" && e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();

            #region //2014/1/3 需求：禁止将自动转货成分商品发生转仓业务
            //过滤自动转货的捆绑商品
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // For example, if A, B and C pass the first filter and q2 returns B, then A and C
                // remain and 2 is returned.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }
            #endregion
            // In the multi-item case, this is the only place msg is set.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }

            return validItems.Count;
        }

        /// <summary>
        /// 获取有效的商品信息
        /// </summary>
        /// <param name="items">商品信息集合</param>
        /// <returns></returns>
        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Status is not checked here, and bundles pass even when they do not manage stock. For
            // example, sale_flag "0", item_stock "0" and combine_sta "1" is kept.
            var validItems = items.Where(e => e.sale_flag != "2" && (e.item_stock == "1" || e.combine_sta == "1")).ToList();
            return validItems;
        }

        #endregion
    }
}
