/*
 * Builds the item list a stock-count sheet's item picker loads, by class, brand or main supplier.
 * LoadSelectItems picks one of three filters, each of which starts from GetItemsByBaseWhere. That
 * shared base applies the keyword search, validity rules, extra expressions from the query
 * parameters and the combine_sta exclusion. The result is then de-duplicated, either paged or
 * capped by a system setting, and converted to CRItemDTO rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO, CRDetailDTO, CROrderDTO, t_im_check_master, t_im_check_detail>
    {
        /// <summary>
        /// Keyword search: an item is kept when any one of its number, sub-number, supplier code,
        /// remark, barcode or name contains itemNo; a null or empty itemNo leaves the query
        /// unfiltered.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetLikeQueryableItemsWithItemNameQuery(string stockNo, string curOperId, string itemNo)
        {
            IQueryable<InnerItemInfo> innerItems = GetAllQueryableItems(stockNo, curOperId);
            if (!string.IsNullOrEmpty(itemNo))
            {
                innerItems = innerItems.Where(i => i.item_no.Contains(itemNo) || i.item_subno.Contains(itemNo) || i.item_supcust.Contains(itemNo) || i.item_rem.Contains(itemNo)
                    || i.item_barcode.Contains(itemNo) || i.item_name.Contains(itemNo));
            }
            return innerItems;
        }

        /// <summary>
        /// 加载盘点商品
        /// </summary>
        public virtual List<CRItemDTO> LoadSelectItems(string type, string id, string stockNo, Dictionary<string, object> dicQueryParams, string currentOperId, string currentBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            List<CRItemDTO> items = new List<CRItemDTO>();
            total = 0;
            IQueryable<InnerItemInfo> query = null;
            switch (type)
            {
                case "cls": //分类商品
                    query = this.GetItemsByClsNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "brand"://品牌商品
                    query = this.GetItemsByBrandNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
                case "supply": //供应商商品 
                    query = this.GetItemsBySupplyNo(id, stockNo, dicQueryParams, currentOperId, currentBranchNo);
                    break;
            }

            // Without both paging values, the raw query is capped at the configured popup page
            // size, ordered by item number, before de-duplication.
            if (!pageIndex.HasValue || !pageSize.HasValue)
            {
                int defaultMaxCount = 200;
                // TryParse writes 0 into defaultMaxCount when parsing fails, so the fallback of
                // 200 has to be assigned again below.
                if (!int.TryParse(sysSetSrv.GetSystemValByVarId("pop_pagesize_set", null), out defaultMaxCount))
                {
                    defaultMaxCount = 200;
                }
                query = query.OrderBy(i => i.item_no).Take(defaultMaxCount);
            }

            IQueryable<DistinctInnerItemInfo> distinctQueryableItems = DistinctQueryableItems(query);

            IQueryable<DistinctInnerItemInfo> distinctQueryableItemsPage = distinctQueryableItems;
            // Total counts every distinct row before the page is cut. Pages are 1-based: pageIndex
            // 3 with pageSize 20 skips 40 rows and takes 20.
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = distinctQueryableItems.Count();
                distinctQueryableItemsPage = distinctQueryableItems.OrderBy(i => i.item_no).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            List<CRItemDTO> crItemDTOs = Convert2ItemDTO(distinctQueryableItemsPage);
            // In the capped, unpaged case, total is the number of converted rows, so it is at most
            // the cap.
            if (!pageSize.HasValue || !pageIndex.HasValue)
            {
                total = crItemDTOs != null ? crItemDTOs.Count : 0;
            }
            if (crItemDTOs != null && crItemDTOs.Count > 0)
            {
                items.AddRange(crItemDTOs);
            }
            return items;
        }


        /// <summary>
        /// Class codes match by prefix: id "01" keeps items whose item_clsno starts with "01", such
        /// as "0105".
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByClsNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);
            if (!string.IsNullOrEmpty(id.Trim()))
            {
                items = items.Where(i => i.item_clsno.Substring(0, id.Length) == id);
            }
            return items;
        }

        /// <summary>
        /// Brand matching depends on the brand_one_level_6bit setting. When it is "1", the brand
        /// must equal id exactly; any other value, or the default "0", matches by prefix.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBrandNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                string brandOneLevel6bit = sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if ("1".Equals(brandOneLevel6bit))
                {
                    items = items.Where(i => i.item_brand == id);
                }
                else
                {
                    items = items.Where(i => i.item_brand.Substring(0, id.Length) == id);
                }
            }
            return items;
        }

        /// <summary>
        /// Supplier filtering compares main_supcust to id exactly, never by prefix.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsBySupplyNo(string id, string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            IQueryable<InnerItemInfo> items = GetItemsByBaseWhere(stockNo, dicQueryParams, curOperId, curBranchNo);

            if (!string.IsNullOrEmpty(id.Trim()))
            {
                items = items.Where(i => i.main_supcust == id);
            }
            return items;
        }

        /// <summary>
        /// Shared base query for all three selectors. Every filter is added with Where, so
        /// conditions combine with AND.
        /// </summary>
        protected virtual IQueryable<InnerItemInfo> GetItemsByBaseWhere(string stockNo, Dictionary<string, object> dicQueryParams, string curOperId, string curBranchNo)
        {
            string itemNo = Convert.ToString(dicQueryParams.ContainsKey("itemNo") == true ? dicQueryParams["itemNo"] : "");
            string checkNo = Convert.ToString(dicQueryParams.ContainsKey("checkNo") == true ? dicQueryParams["checkNo"] : "");

            var yhbLoadFilterCondition = new
            {
                filterItemNoType = Convert.ToString(dicQueryParams.ContainsKey("filterItemNoType") == true ? dicQueryParams["filterItemNoType"] : "")
            };

            // When a checkNo is given, it is passed on joined to the stock number with "|" as one
            // string.
            if (!string.IsNullOrEmpty(checkNo))
            {
                stockNo = stockNo + "|" + checkNo;
            }

            IQueryable<InnerItemInfo> items = this.GetLikeQueryableItemsWithItemNameQuery(stockNo, curOperId, itemNo);
            items = GetValidQueryableItems(items);
            // Each expression built from the query parameters narrows the items further; a null or
            // empty list adds nothing.
            List<Expression<Func<InnerItemInfo, bool>>> listCondition = this.CreateSelectItemWhereExpr(dicQueryParams);
            if (listCondition != null && listCondition.Count > 0)
            {
                foreach (var cdt in listCondition)
                {
                    items = items.Where(cdt);
                }
            }

            //云货宝
            if (!string.IsNullOrEmpty(yhbLoadFilterCondition.filterItemNoType))
            {
                // Filtering uses string Contains on the filter text. With filterItemNoType "12",
                // items whose combine_sta is "1", "2" or "12" are all excluded.
                items = items.Where(t => !yhbLoadFilterCondition.filterItemNoType.Contains(t.combine_sta));
            }

            return items;
        }

    }
}
