/*
 * Validates the goods entered on a stock-adjustment sheet. GetInValidQueryableItems narrows a
 * query of item records to those that fail stock rules, then builds an HTML message that groups
 * their item numbers by reason. ValidateItems checks the records found for one entered item
 * number. It returns how many are usable, passes them out through validItems and puts the reason
 * for any failure in msg. A single record is checked rule by rule so that msg names the first rule
 * it breaks. Several records are filtered together, and components of auto-convert items are
 * excluded only when the TradeVersions setting is "A".
 */
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存调整应用服务。
    /// </summary>
    public partial class DCAppService : BaseBusinessAppService<DCMasterDTO, DCDetailDTO, DCOrderDTO, DCItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 取与库存相关的无效商品
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            //本次输入的所有商品（可能会有重复的）
            items = items.Where(e => e.item_stock != "1" && e.combine_sta != "1" || e.sale_flag == "2");
            // Because && binds before ||, a record is kept when it neither manages stock nor is a
            // bundle, or when it is retired (sale_flag "2"). Duplicate records stay, so an item
            // number can be listed twice.
            var itemList = items.ToList();
            // When no record is kept, the message is cleared and the method still reports success.
            if (itemList.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            string noRow = string.Empty;
            string noSave = string.Empty;
            string noManage = string.Empty;
            string disableItems = string.Empty;
            string noOccur = string.Empty;
            // Each reason string starts empty and receives its heading on first use. Every item
            // number is then appended with a trailing comma.
            msg = string.Empty;
            foreach (var item in itemList)
            {
                // Because of the else-if, a record matching both rules is listed only under the
                // no-stock heading, never under retired.
                if (item.item_stock != "1" && item.combine_sta != "1")//如果不管理库存并且商品捆绑标志位非1则为非捆绑商品
                {
                    if (string.IsNullOrWhiteSpace(noSave))
                    {
                        noSave = "<br>不管理库存并且非捆绑商品：";
                    }
                    noSave += string.Format("{0},", item.item_no);
                }
                else if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(disableItems))
                    {
                        disableItems = "<br>已淘汰：";
                    }
                    disableItems += string.Format("{0},", item.item_no);
                }
                // A null stock_qty makes <= 0 false, so only records with a known quantity of zero
                // or less are listed. This check runs independently of the reason chosen above.
                if (item.stock_qty <= 0 && item.stock_qty !=null)//商品库存<=0或者还未发生业务
                {
                    if (string.IsNullOrWhiteSpace(noOccur))
                    {
                        noOccur = "<br>系统库存为0或者未发生业务的商品：";
                    }
                    noOccur += string.Format("{0},", item.item_no);
                }
            }
            if (!string.IsNullOrWhiteSpace(noRow))
            {
                noRow = noRow.Substring(0, noRow.Length - 1);
                msg += string.Concat(noRow, "。");
            }
            if (!string.IsNullOrWhiteSpace(noSave))//不管理库存
            {
                // Substring drops the final comma, so "…：A1,B2," becomes "…：A1,B2" and then gets
                // "。". The groups are joined in a fixed order: no-stock, retired, zero stock.
                noSave = noSave.Substring(0, noSave.Length - 1);
                msg += string.Concat(noSave, "。");
            }
            if (!string.IsNullOrWhiteSpace(noManage))
            {
                noManage = noManage.Substring(0, noManage.Length - 1);
                msg += string.Concat(noManage, "。");
            }
            if (!string.IsNullOrWhiteSpace(disableItems))//已淘汰
            {
                disableItems = disableItems.Substring(0, disableItems.Length - 1);
                msg += string.Concat(disableItems, "。");
            }
            if (!string.IsNullOrWhiteSpace(noOccur))//库存为0或者未发生业务
            {
                noOccur = noOccur.Substring(0, noOccur.Length - 1);
                msg += string.Concat(noOccur, "。");
            }
            // True is returned whether or not anything was listed, so callers must inspect msg.
            return true;
        }
        /// <summary>
        /// 对除包装外商品内码的集合作有效性验证。
        /// </summary>
        /// <param name="items"></param>
        /// <param name="itemNo"></param>
        /// <param name="validItems"></param>
        /// <param name="msg"></param>
        /// <returns>有效商品的个数；返回-1表示发生异常</returns>
        /// <see cref="BaseBusinessAppService{TMDTO,TDDTO,TOrderDTO,TIDTO,TBarcodeQtyDTO,TMaster,TDetail}.ValidateItem"/>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated as empty, which gives the not-found message and a result of
            // 0.
            var itemList = items ?? new List<InnerItemInfo>();

            // This stays null unless the multi-record branch runs the auto-convert query.
            List<string> autoConvertItems = null;
            if (itemList.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }
            if (itemList.Count == 1)
            {
                var dto = itemList.First();
                // The checks run in order and the first failure sets msg and returns 0: status,
                // retired, bundle, auto-convert component, not stock-managed, non-positive stock.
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
                if (dto.item_stock != "1" && dto.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】为捆绑商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }

                #region --检查商品是否自动转货--
                // Looks for any item with combine_sta "4" whose combine/split rows list this item
                // as a component. The projected 1 only feeds Any.
                var exitsAutoInfo = from i in Repository.t_bd_item_info
                                    join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                    where i.combine_sta == "4" && c.item_no == dto.item_no
                                    select 1;
                if (exitsAutoInfo.Any())
                {
                    msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                #endregion

                if (dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生库存调整业务！", itemNo);
                    return 0;
                }
                // A null quantity passes this check because the comparison is false. The shared
                // filter below still drops it, since null > 0 is also false, so such a record ends
                // with "没有符合条件的商品！".
                if (dto.stock_qty <= 0 && dto.stock_qty != null)
                {
                    msg = string.Format("商品【{0}】库存为0或者未发生业务 ！", itemNo);
                    return 0;
                }
            }
            else//前台输入了多条商品记录
            {
                //检查是否存在自动转货的商品
                if (sysSetSrv.GetSystemValByVarId("TradeVersions", null) == "A")
                {
                    // Item numbers are taken from every record, valid or not, and sent in a single
                    // Contains query.
                    var itemNos = itemList.Select(e => e.item_no).ToList();

                    var exitsAutoInfo = from i in Repository.t_bd_item_info
                                        join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                                        where i.combine_sta == "4" && itemNos.Contains(c.item_no)
                                        select c.item_no;

                    autoConvertItems = exitsAutoInfo.ToList();//存在自动转货的商品列表
                }
            }
            // This filter applies to both branches and keeps a single record that passed every
            // check. A record remains only if its status is "1", it is not retired, it manages
            // stock, it is not a bundle and its stock_qty is above zero.
            validItems = itemList.Where(e => e.status == "1" && e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.stock_qty > 0).ToList();
            if (autoConvertItems != null && autoConvertItems.Any())
            {
                // Removes components of auto-convert items. Under other trade versions the list
                // stays null and nothing is removed here.
                validItems = validItems.Where(i => !autoConvertItems.Contains(i.item_no)).ToList();
            }

            // Multi-record input gets only this generic message, with no reason given per item.
            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }
    }
}
