/*
 * Narrows a queryable item set to items that may be offered, with rules that switch on the
 * "TradeVersions" system value. Both branches keep items that are stocked (item_stock "1") or have
 * combine_sta "1" or "P", and drop sale_flag "2" and "3". They differ in how components of
 * combine_sta "4" items are treated.
 */
using System;
using System.Linq;
using System.Data.Entity;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.Common;
using System.Transactions;
using System.Data;
using EVMETOR.ESHOP5.PublicComponent;
using Evmetor.Payments;
using System.Data.SqlTypes;
using System.Data.Entity.Infrastructure;
using System.Net.Http;
using System.Net.Http.Headers;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            if (sysSetSrv.GetSystemValByVarId("TradeVersions") == "A")
            {
                // Collects the component item numbers of combine_sta "4" items, loaded into memory
                // so the later Contains check runs against a fixed list.
                var itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                    i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                    .Where(h => h.i.combine_sta == "4").Select(h => h.c.item_no).ToList();

                // In version "A", a non-stock item also passes if it is one of those components.
                items = items.Where(e => e.item_stock == "1" ||
                    (e.item_stock != "1" && e.combine_sta == "1") ||
                    (e.item_stock != "1" && e.combine_sta == "P") ||
                    (e.item_stock != "1" && itemList.Contains(e.item_no)));
                items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3");
                // When this setting returns false, any item whose master record has sale_flag "3"
                // is also excluded by item number.
                if (_dySetSrv.AllowBranchDeliveryHeaderSBuying() == false)
                {
                    var stopBuyingList = Repository.t_bd_item_info
                        .Where(i => i.sale_flag == "3").Select(i => i.item_no).ToList();
                    // An empty list adds no predicate.
                    if (stopBuyingList.Count > 0)
                        items = items.Where(e => !stopBuyingList.Contains(e.item_no));
                }
            }
            else
            {
                items = items.Where(e => (e.item_stock == "1") ||
                    (e.item_stock != "1" && e.combine_sta == "1") ||
                    (e.item_stock != "1" && e.combine_sta == "P"));
                items = items.Where(e => e.sale_flag != "2" && e.sale_flag != "3");
                var itemList = Repository.t_bd_item_info.Join(Repository.t_bd_item_combsplit,
                       i => i.item_no, c => c.comb_item_no, (i, c) => new { i, c })
                       .Where(h => h.i.combine_sta == "4").Select(h => h.c.item_no).ToList();
                // Outside version "A", those components are excluded even when stocked.
                items = items.Where(e => !itemList.Contains(e.item_no));
            }
            // Runs after either branch, so no combine_sta "1" item is returned.
            items = items.Where(e => e.combine_sta != "1");
            return items;
        }
    }
}
