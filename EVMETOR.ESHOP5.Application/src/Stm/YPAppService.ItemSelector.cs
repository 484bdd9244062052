/*
 * Builds item queries for the stock-count item picker, narrowing one shared base query by category
 * prefix, brand or main supplier. Each of the three selector methods first calls
 * GetItemsByBaseWhere, which starts from a name-like query for the store and operator, keeps valid
 * items, applies where-expressions built from the query parameters and drops items by combine
 * status. The results stay IQueryable, so all filters compose into one deferred query that runs
 * only when the caller enumerates it.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 		联营进店盘点移动端服务实现类
    /// </summary>
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, EVMETOR.ESHOP5.Entity.t_im_checkrecord_master, EVMETOR.ESHOP5.Entity.t_im_checkrecord_detail>
    {
        #region 查询相关
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams,string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo,dicQueryParams,curOperId, curBranchNo);
            // A blank or whitespace id keeps every base item; otherwise id is a category prefix,
            // so "01" matches clsno "0105".
            if (!string.IsNullOrEmpty(id.Trim()))
                items = items.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            return items;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo,dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Setting "1" makes brand matching exact; any other value, including the default
                // "0", matches by prefix like categories.
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if("1".Equals(brand_one_level_6bit))
                    items = items.Where(i => i.item_brand == id);
                else
                    items = items.Where(i => i.item_brand.Substring(0, id.Length) == id); 
            }
            return items;
        }

        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo,dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                // Supplier matching is always exact, never by prefix.
                items = items.Where(i => i.main_supcust == id);
            }
            return items;
        }
        /// <param name="stockNo">门店号</param>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo,Dictionary<string,object> dicQueryParams, string curOperId, string curBranchNo)
        {
            // The "itemNo" parameter is passed on as the name search text; a missing key becomes
            // an empty string.
            string itemName = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString(dicQueryParams["itemNo"]) : "";
            string filterItemNoType = dicQueryParams.ContainsKey("filterItemNoType") ? Convert.ToString(dicQueryParams["filterItemNoType"]) : "";
            var items = GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemName);
            items = GetValidQueryableItems(items);

            // Each returned expression is chained with Where, so the conditions combine as a
            // logical AND.
            var typeWheres = CreateSelectItemWhereExpr(dicQueryParams);
            if (typeWheres != null && typeWheres.Count > 0)
            {
                foreach (var where in typeWheres)
                {
                    items = items.Where(where);
                }
            }
            // This is a substring test on the string: with filterItemNoType "12", items whose
            // combine_sta is "1" or "2" are dropped.
            if (!string.IsNullOrEmpty(filterItemNoType))
                items = items.Where(t => !filterItemNoType.Contains(t.combine_sta));
            return items;
        }

        #endregion
    }
}
