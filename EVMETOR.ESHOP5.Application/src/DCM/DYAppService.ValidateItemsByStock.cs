/*
 * Filters the candidate rows for one entered item code down to those that may be ordered. It
 * returns their count, the surviving rows through validItems, and a rejection message through msg.
 * A single row is checked field by field and may set the combine, split or auto-convert flag;
 * several rows are only screened against lookup lists, and only when the TradeVersions system
 * value is "A". The flags choose which field filters apply, and the lists then remove matching
 * item numbers. When the auto-convert flag is set, the stored procedure pr_get_ctm_info replaces
 * the filtered rows for the given stock number.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Infrastructure;

using EVMETOR.ESHOP5.Entity;

using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Returns 0 with msg set on each rejection, otherwise the row count; on success msg is
        /// left as the caller passed it.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items,string itemNo, string stockNo, out List<InnerItemInfo> validItems,ref string msg)
        {
            validItems =new List<InnerItemInfo>();

            // A null list is treated like an empty one, so it gets the "does not exist" message
            // instead of throwing.
            var data = items ?? new List<InnerItemInfo>();

            List<string> autoConvertItems = null;

            // Read once and used by both the single-row and the multi-row branch.
            var IsAllowBranchDeliveryHeaderSBuying = _dySetSrv.AllowBranchDeliveryHeaderSBuying();
            List<string> stopBuyingItems = null;

            if (data.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！",itemNo);
                return 0;
            }

            bool isComb = false;

            bool isSplit = false;

            bool isCtm = false;

            // Only a single row gets these per-field rejections; lists of several rows go straight
            // to the filtering below.
            if (data.Count == 1)
            {
                var dto = data.First();

                if (dto.status != "1") { msg = string.Format("商品【{0}】不允许采购！", itemNo); return 0; }

                if (dto.sale_flag == "2") { msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo); return 0; }

                if (dto.sale_flag == "3") { msg = string.Format("该商品【{0}】已经停购,禁止门店要货！", itemNo); return 0; }

                if (dto.combine_sta.Equals("1")) { isComb = true; }

                if (dto.combine_sta.Equals("P")) { isSplit = true; }

                if ((sysSetSrv.GetSystemValByVarId("TradeVersions")) == "A" && !IsAllowBranchDeliveryHeaderSBuying)
                {
                    // Looks up the stored row by dto.item_no, so the table's sale_flag decides,
                    // not the passed-in value.
                    var hasStopBuyed = Repository.t_bd_item_info.Where(i => i.sale_flag == "3" && i.item_no == dto.item_no).Select(i => 1).Any();

                    if (hasStopBuyed) { msg = string.Format("总部商品【{0}】已经停购，禁止门店要货！", itemNo); return 0; } 
                }

                // Matches combination rows whose parent item has combine_sta "4" and whose
                // component is this item; any match makes it an auto-convert component.
                var stock_by_item_no =     Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,i=>i.item_no,c=>c.comb_item_no,(i,c)=>new {i,c})
                .Where(h => h.i.combine_sta == "4" && h.c.item_no == dto.item_no).Select(c=>1);

                var hasCtm = stock_by_item_no.Any();

                if (hasCtm)
                {
                    if ((sysSetSrv.GetSystemValByVarId("TradeVersions")) != "A") { msg = string.Format("商品【{0}】是自动转货成分商品，禁止发生要货业务！", itemNo); return 0; }

                    isCtm = true;
                }

                // Example: with TradeVersions "B", a plain item with item_stock "0" is rejected;
                // under "A" the same item passes.
                if ((sysSetSrv.GetSystemValByVarId("TradeVersions")) != "A"&&!isComb && !isSplit && !isCtm && dto.item_stock != "1")
                {
                    msg = string.Format("商品【{0}】不管理库存，禁止发生要货业务！", itemNo);

                    return 0;
                }
            }
            else if ((sysSetSrv.GetSystemValByVarId("TradeVersions")) == "A")  //总部 且不是单品（集合时不判断）
            {
                // Each entered row that is a component of a combine_sta "4" item lands in
                // autoConvertItems; stopBuyingItems loads every sale_flag "3" item number in the
                // table.
                var itemNos = data.Select(e => e.item_no).ToList();

                var stockByCompItemNo = Repository.t_bd_item_info
                  .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                  .Where(h => h.i.combine_sta == "4" && itemNos.Contains(h.c.item_no)).Select(h => h.c.item_no);

                autoConvertItems = stockByCompItemNo.ToList();//出统计集合商品当中 含有转货成分的 商品编码/成分编码

                if (!IsAllowBranchDeliveryHeaderSBuying)
                {
                    var stopBuying = Repository.t_bd_item_info.Where(i => i.sale_flag == "3").Select(i => i.item_no);

                    stopBuyingItems = stopBuying.ToList();
                }
            }

            // Plain items also drop combine_sta "1" rows, and outside "A" need item_stock "1";
            // flagged items only drop sale_flag "2".
            if (!isComb && !isSplit && !isCtm)
            {
                if ((sysSetSrv.GetSystemValByVarId("TradeVersions")) == "A")//总部
                {
                    validItems = data.Where(e => e.sale_flag != "2" && e.combine_sta != "1").ToList();
                }
                else
                {
                    validItems = data.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1").ToList();
                }
            }
            else
            {
                validItems = data.Where(e => e.sale_flag != "2").ToList();
            }

            if (autoConvertItems != null && autoConvertItems.Any())//集合商品 当中含有 转货成分商品时  排除这些成分商品
            {
                // Example: for rows A, B, C where B is a component, validItems keeps A and C.
                validItems = validItems.Where(e => !autoConvertItems.Contains(e.item_no)).ToList();
            }

            if (stopBuyingItems != null && stopBuyingItems.Any())//门店作业时 排除当中含有的总部 停购 商品
            {
                validItems = validItems.Where(e => !stopBuyingItems.Contains(e.item_no)).ToList();
            }

            // Also reached when a single row passed the checks above but failed the field filter.
            if (validItems.Count == 0) { msg = "没有符合条件的商品！";return 0; } 

            // Only the single-row branch sets isCtm.
            if (isCtm)//转货成分商品 参数化处理  isCtm 标识为true时代表 编码本身有转货关系
            {
                var itemNos = data.Select(e => e.item_no).ToList();
                //查出编码本身 有转货关系的 编码 包括本身编号
                var ctm=   Repository.t_bd_item_info
                   .Join(Repository.t_bd_item_combsplit, i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                   .Where(h =>h.i.combine_sta== "4"&& itemNos.Contains(h.c.item_no)).Select(h => h.c.item_no);

                autoConvertItems = ctm.ToList();

                // Adds any remaining valid rows with sale_flag "3" to the freshly queried
                // component list.
                autoConvertItems = autoConvertItems.Union(validItems.Where(e=> e.sale_flag == "3").Select(e => e.item_no)).ToList();//添加掉停购商品  以便下面的统一处理

                List<InnerItemInfo> convertItems = new List<InnerItemInfo>();

                SqlParameter[] parameters = new SqlParameter[2]
                {
                  new SqlParameter("@itemno_list",string.Join("|",autoConvertItems)),
                  new SqlParameter("@stockNo",stockNo),
                };

                 var command = "exec dbo.pr_get_ctm_info @itemno_list,@stockNo";

                try
                {
                    // The procedure's rows replace validItems entirely, mapped to InnerItemInfo by
                    // column name, so the filtering above mainly decides the empty check.
                    convertItems = Repository.Database.SqlQuery<InnerItemInfo>(command, parameters).ToList();//item_stock 包括转货成分商品 在内的 集合编码的库存 
                       
                    validItems = convertItems; //以处理后的成分编码 为主     
                }
                catch (Exception ex)
                {
                    throw ex;
                }

                // Can return 0 here without msg being set.
                return convertItems.Count;
            }
            else
            {
               return validItems.Count;
            }
        }  
    }
}
