/*
 * Returns the given item numbers that have an item-info row whose combine_sta is one of four
 * listed states.
 */
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Linq;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class ItemComposeAppService
    {
        /// <summary>
        /// 查询组合商品的申请记录
        /// </summary>
        /// <param name="item_nos"></param>
        /// <returns></returns>
        public IEnumerable<string> QueryItems(string[] item_nos)
        {
            // Only rows whose combine_sta is exactly "1", "2", "3" or "4" match.
            string[] searchState = new string[] { "1", "2", "3", "4" };
            // ToList runs the filter once. An item number with several matching rows appears once
            // per row, and an empty array gives an empty result.
            IEnumerable<string> sout = _collection.t_bd_item_info.Where(x => searchState.Contains(x.combine_sta) && item_nos.Contains(x.item_no))
            .ToList().Select(x => x.item_no);
            return sout;
        }
    }
}
