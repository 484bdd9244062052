/*
 * Lists item-info rows whose combine_sta is a code from 1 to 4, optionally narrowed by a keyword,
 * left-joined to their item class and shaped into anonymous display records. The query is built
 * lazily on one static repository and runs only when the caller enumerates it.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ItemComposeAppService
    {
        /// <summary>
        /// One instance is shared by every service instance and call, and the returned queries
        /// refer to it.
        /// </summary>
        static readonly EvmetorRepository _collection = new EvmetorRepository();
        /// <summary>
        /// 查询商品明细
        /// </summary>
        /// <returns></returns>
        public IEnumerable<object> QueryOrders(string item_no)
        {
            // A row with any other combine_sta value, such as "0", is never returned.
            string[] searchState = new string[] { "1", "2", "3", "4" };
            var war = _collection.t_bd_item_info.Where(x => searchState.Contains(x.combine_sta));
            if (!string.IsNullOrEmpty(item_no))
            {
                // The keyword matches as a substring of either the name or the number; a null or
                // empty keyword leaves only the state filter.
                war = war.Where(x => x.item_name.Contains(item_no) || x.item_no.Contains(item_no));
            }
            // DefaultIfEmpty keeps items that have no matching class row.
            var orderList = from info in war
                            join cls1 in _collection.t_bd_item_cls on info.item_clsno equals cls1.item_clsno into tempb
                            from cls in tempb.DefaultIfEmpty()
                            select new
                            {
                                item_no = info.item_no,
                                combine_sta = info.combine_sta == "1" ? "捆绑商品" : info.combine_sta == "2" ? "制单拆分" : info.combine_sta == "3" ? "制单组合" : info.combine_sta == "4" ? "自动转货" : string.Empty,
                                item_subno = info.item_subno,
                                item_name = info.item_name,
                                item_subname = info.item_subname,
                                price = info.price,
                                base_price = info.base_price,
                                item_clsname = cls.item_clsname,
                                item_clsno = info.item_clsno,
                                unit_no = info.unit_no,
                                item_size = info.item_size,
                                item_rem = info.item_rem,
                                hav_sub = _collection.t_bd_item_combsplit.Count(y => y.comb_item_no == info.item_no) > 0 ? "是" : "否"
                            };
            return orderList;
        }
    }
}
