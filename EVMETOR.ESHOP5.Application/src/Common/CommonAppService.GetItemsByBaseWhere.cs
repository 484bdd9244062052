/*
 * Builds a deferred item query for the current operator, starting from a name match on itemNo,
 * then narrowing by sale flag, fitting flag, combine type and, for PO transactions, the branch's
 * sale_flag "3" price rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        #region "根据where条件获取商品信息"
        protected virtual IQueryable<t_bd_item_info> GetItemsByBaseWhere(Dictionary<string, Object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // Missing keys become empty strings, which turn their filters off.
            string itemNo = System.Convert.ToString(dicQueryParams.ContainsKey("itemNo") ? dicQueryParams["itemNo"] : "");
            string tryFlag = System.Convert.ToString(dicQueryParams.ContainsKey("try_flag") ? dicQueryParams["try_flag"] : "");
            string itemNoType= System.Convert.ToString(dicQueryParams.ContainsKey("itemNoType") ? dicQueryParams["itemNoType"] : "");

            IQueryable<t_bd_item_info> queryableItems = GetLikeQueryableItemsWithItemNameQuery(curOperId, itemNo);
            // Items whose sale_flag is "2" are dropped in every case.
            queryableItems = queryableItems.Where(i => i.sale_flag != "2");
            // 试衣属性
            if (tryFlag == "1")
            {
                queryableItems = queryableItems.Where(t => t.try_flag == "1" && t.combine_sta != "1");
            }
            if (!string.IsNullOrEmpty(itemNoType))
            {
                // This is a substring test on the parameter, so itemNoType "01" keeps combine_sta
                // "0", "1" or "01".
                queryableItems = queryableItems.Where(t => itemNoType.Contains(t.combine_sta));
            }

           string transNo= System.Convert.ToString(dicQueryParams.ContainsKey("transNo") ? dicQueryParams["transNo"] : "");
            if (!string.IsNullOrWhiteSpace(transNo)&& transNo.ToUpper().Trim()=="PO")
            {
               // This query runs at once for the current branch, and the item numbers it returns
               // are excluded; an empty list skips the filter.
               var branchItems=Repository.t_pc_branch_price.Where(a => a.sale_flag == "3" && a.branch_no == curBranchNo).Select(a=>a.item_no).ToList();
                if (branchItems!=null&&branchItems.Count>0)
                      queryableItems = queryableItems.Where(t =>!branchItems.Contains(t.item_no));
            }

            // The query has not run yet, so callers can still add paging or more filters.
            return queryableItems;
        }

        #endregion
    }
}
