/*
 * Builds deferred item queries limited by an operator's data rights. GetAllQueryableItems narrows
 * the full item set using the price data authorization setting and the operator's brand and
 * category rights. GetLikeQueryableItemsWithItemNameQuery adds a keyword search on top of that
 * result, so searches keep the same limits. The item query runs only when the caller enumerates
 * it.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    using global::EVMETOR.ESHOP5.Domain.Admin.Contract;
    using global::EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Domain.Admin.Contract;
    using EVMETOR.ESHOP5.Entity;
    using EVMETOR.ESHOP5.Infrastructure.Repositories;
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// 公共基础信息
    /// </summary>
    public partial class CommonAppService : BaseAppService {

        /// <summary>
        /// Returns a query that has not run yet; when the authorization setting is off, it includes
        /// every item.
        /// </summary>
        protected virtual IQueryable<t_bd_item_info> GetAllQueryableItems(string curOperId) {
            IQueryable<t_bd_item_info> queryItem = Repository.t_bd_item_info.AsQueryable();
            if (_sysSet.UsePriceDataAuthorization())
            {
                List<EVMETOR.ESHOP5.Domain.Admin.Contract.DataRight> rights = _operGrant.GetDataRights(curOperId);
                if (rights.Count > 0)
                {
                    // A right of type NO removes all limits, so the unfiltered query is returned
                    // even when brand or category rights are also listed.
                    if (!rights.Any(e => e.dataRightType == DataRightType.NO))
                    {
                        // Each matching right adds another Where clause, so brand and category
                        // filters combine with AND.
                        foreach (var r in rights)
                        {
                            if (r.dataRightType == DataRightType.BRAND && r.typeList.Count>0)
                            {
                                var brand_one_level_6bit = _sysSet.GetSystemValByVarId("brand_one_level_6bit", "0");
                                if (brand_one_level_6bit == "1")
                                {
                                    // In this mode, brand codes come from the operator's grant
                                    // rows with data_type "1" and are compared after trimming;
                                    // r.typeList is not used.
                                    queryItem = (from t in queryItem
                                                 from d in Repository.t_sys_oper_data_grant
                                                 where d.oper_id == curOperId
                                                       && t.item_brand.Trim() == d.data_no.Trim()
                                                       && d.data_type == "1"
                                                 select t);
                                }
                                else{
                                    // Matches on a one- or two-character brand prefix: with
                                    // typeList ["12"], brand "1234" passes through Substring(0,
                                    // 2).
                                    queryItem = queryItem.Where(i => r.typeList.Contains(i.item_brand.Substring(0, 1)) ||
                                                r.typeList.Contains(i.item_brand.Substring(0, 2)));
                                }
                            }
                            if (r.dataRightType == DataRightType.CATEGORY && r.typeList.Count > 0)
                            {
                                // Applies the same one- or two-character prefix rule to the
                                // category number.
                                queryItem = queryItem.Where(i => r.typeList.Contains(i.item_clsno.Substring(0, 1)) ||
                                                r.typeList.Contains(i.item_clsno.Substring(0, 2)));
                            }

                        }
                    }
                }
                else
                {
                    // An operator with no rights at all sees no items.
                    queryItem = queryItem.Where(i=>false);
                }

            }
            return queryItem;
        }

        protected virtual IQueryable<t_bd_item_info> GetLikeQueryableItemsWithItemNameQuery(
            string curOperId,
            string itemNo)
        {
            IQueryable<t_bd_item_info> queryItem = GetAllQueryableItems(curOperId);
            if (!string.IsNullOrEmpty(itemNo))
            {
                // An item qualifies when any of these five columns contains itemNo; a null or
                // empty itemNo keeps the base query unchanged.
                queryItem = queryItem.Where(i => 
                    i.item_no.Contains(itemNo) ||
                    i.item_subno.Contains(itemNo) ||
                    i.item_supcust.Contains(itemNo) ||
                    i.item_rem.Contains(itemNo) ||
                    i.item_name.Contains(itemNo));
            }
            return queryItem;
        }

    }
}
