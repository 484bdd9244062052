/*
 * Narrows a queryable of items and reports the items that fail the same rules. Both methods build
 * one list of component item numbers: item_no values in t_bd_item_combsplit whose comb_item_no
 * belongs to a t_bd_item_info row with combine_sta "4". GetValidQueryableItems drops those items,
 * plus items with sale_flag "2" or combine_sta "1". GetInValidQueryableItems picks the sale_flag
 * "2" items and the component items and writes their numbers into msg.
 */
using System;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO,
    BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 获取有效的商品信息
        /// </summary>
        /// <returns></returns>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // Each Where only extends the query. Nothing runs until the caller enumerates it,
            // except the component list below.
            items = items.Where(e => e.sale_flag != "2");
            items = items.Where(e => e.combine_sta != "1");

            var comb =
                   from i in Repository.t_bd_item_info
                   join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                   where i.combine_sta == "4"
                   select c.item_no;
            // ToList runs the join here, so the later Contains tests a fixed in-memory list of
            // item numbers read during this call.
            var itemList = comb.ToList();

            items = items.Where(e => !itemList.Contains(e.item_no));

            return items;
        }

        /// <summary>
        /// 上架商品判断
        /// </summary>
        /// <param name="items"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items,ref string msg)
        {
            // Same component list as in GetValidQueryableItems, built again here.
            var itemList = (from i in Repository.t_bd_item_info
                        join c in Repository.t_bd_item_combsplit on i.item_no equals c.comb_item_no
                        where i.combine_sta == "4"
                        select c.item_no).ToList();
            items = items.Where(e => e.sale_flag == "2" || 
                        itemList.Contains(e.item_no) 
                        );
            // An item that meets both conditions appears once and goes to the sale_flag "2" group,
            // because that test comes first in the loop.
            var invalidItems = items.ToList();
            if (invalidItems.Count > 0)
            {
                var stubedItemNoStr = string.Empty;
                var canceledItemNoStr = string.Empty;
                msg = string.Empty;
                foreach (var i in invalidItems)
                {
                    if (i.sale_flag == "2")
                    {
                        // The heading is added only before a group's first number, so an empty
                        // group adds nothing to msg.
                        if (string.IsNullOrWhiteSpace(canceledItemNoStr))
                        { canceledItemNoStr = "<br>已淘汰："; }
                        
                        canceledItemNoStr += string.Format("{0},", i.item_no);
                    }
                    else { 
                        if (string.IsNullOrWhiteSpace(stubedItemNoStr))
                        { stubedItemNoStr = "<br>自动转换的成分商品："; }
                   
                        stubedItemNoStr += string.Format("{0},", i.item_no);
                    }
                }
                //自动转换的成分商品
                if (!string.IsNullOrWhiteSpace(stubedItemNoStr))
                {
                    // Drops the trailing comma, so "<br>已淘汰：A1,A2," becomes "<br>已淘汰：A1,A2" before
                    // "。" is appended.
                    stubedItemNoStr = stubedItemNoStr.Substring(0, stubedItemNoStr.Length - 1);
                    // The component group is written into msg before the sale_flag "2" group.
                    msg += string.Format("{0}。", stubedItemNoStr);
                }
                //已淘汰
                if (!string.IsNullOrWhiteSpace(canceledItemNoStr)) {
                    canceledItemNoStr = canceledItemNoStr.Substring(0, canceledItemNoStr.Length - 1);
                    msg += string.Format("{0}。", canceledItemNoStr);
                }

                return true;
            }
            else
            { msg = string.Empty; }
            return true;

        }
    }
}
