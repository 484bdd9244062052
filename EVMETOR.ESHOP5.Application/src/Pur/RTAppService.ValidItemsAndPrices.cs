/*
 * Part of the purchase service class: it narrows an item query to purchasable items, builds a
 * message listing items that fail those checks, and passes price lookups for supplier, scheme and
 * sale prices on to helper methods. The filter and the message both test the same InnerItemInfo
 * fields (status, item_stock, combine_sta, sale_flag), each compared as a string. The price
 * methods read extra keys from a queryParams dictionary and return the helpers' lists unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using System.Dynamic;

using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;
using Evmetor.Payments;
using System.Data.SqlClient;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        /// <summary>
        /// Each Where is chained onto the query, so nothing runs here. An item passes only if its
        /// status is "1", it manages stock ("1"), it is not bundled, and its sale_flag is not "2".
        /// </summary>
        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            items = items.Where(e=>e.status=="1");
            items = items.Where(e => e.item_stock == "1" && e.combine_sta !="1");//不会捆绑商品
            items = items.Where(e => e.sale_flag != "2");//已淘汰的商品不进入后续的计算
            return items;
        }

        /// <summary>
        /// Always returns true. The result is carried in msg, which is empty when no item fails and
        /// otherwise holds one "&lt;br&gt;"-prefixed group per failure kind.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            items = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2");//筛选出不合法的商品信息
            // Runs the query once so the loop below works on fetched rows.
            var itemsList = items.ToList();
            if (itemsList.Count <= 0)
            {
                msg = string.Empty;
                return true;
            }

            var notAllowedItemNos = string.Empty;
            var notSelledItemNos = string.Empty;
            var notManagedItemNos = string.Empty;
            var saleFlagXItemNos = string.Empty;

            msg = string.Empty;
            // Each item goes only into the first group it matches, checked in the order status,
            // stock/bundle, then sale flag "2". The continue keeps it from being listed twice.
            foreach (var item in itemsList)
            {
                if (item.status != "1")
                {
                    if (string.IsNullOrWhiteSpace(notAllowedItemNos))
                    {
                        // The group header is written only once, when the group is still empty.
                        notAllowedItemNos = "<br>不允许采购：";
                    }
                    notAllowedItemNos += string.Format("{0},", item.item_no);
                    continue;
                }

                if (item.item_stock != "1" && item.combine_sta != "1")
                {
                    if (string.IsNullOrWhiteSpace(notManagedItemNos))
                    {
                        notManagedItemNos = "<br>不管理库存并且非捆绑商品：";
                    }
                    notManagedItemNos += string.Format("{0},", item.item_no);
                    continue;
                }

                if (item.sale_flag == "2")
                {
                    if (string.IsNullOrWhiteSpace(saleFlagXItemNos))
                    {
                        saleFlagXItemNos = "<br>已淘汰：";
                    }
                    saleFlagXItemNos += string.Format("{0},", item.item_no);
                    continue;
                }

                if(item.sale_flag == "3")
                {
                    if (string.IsNullOrWhiteSpace(notSelledItemNos))
                    {
                        notSelledItemNos = "<br>已停购：";
                    }
                    notSelledItemNos += string.Format("{0},", item.item_no);
                    continue;
                }
            }

            // Drops the trailing comma left by each append and closes the group with "。". Groups
            // are joined in this fixed order, not loop order: item A with status "0" and item B
            // with status "1", item_stock "1", sale_flag "2" give "<br>不允许采购：A。<br>已淘汰：B。".
            if (!string.IsNullOrWhiteSpace(notAllowedItemNos))
            {
                notAllowedItemNos = notAllowedItemNos.Substring(0, notAllowedItemNos.Length - 1);
                msg = msg + notAllowedItemNos + "。";
            }

            if (!string.IsNullOrWhiteSpace(notManagedItemNos))
            {
                notManagedItemNos = notManagedItemNos.Substring(0, notManagedItemNos.Length - 1);
                msg = msg + notManagedItemNos + "。";
            }

            if(!string.IsNullOrWhiteSpace(notSelledItemNos))
            {
                notSelledItemNos = notSelledItemNos.Substring(0, notSelledItemNos.Length - 1);
                msg = msg + notSelledItemNos + "。";
            }

            if(!string.IsNullOrWhiteSpace(saleFlagXItemNos))
            {
                saleFlagXItemNos = saleFlagXItemNos.Substring(0, saleFlagXItemNos.Length - 1);
                msg = msg + saleFlagXItemNos + "。";
            }
            return true;
        }

        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {

            // queryParams must hold "supplyNo"; a missing key throws KeyNotFoundException. Its
            // value is taken as text, null as "".
            var supplyNo = Convert.ToString(queryParams["supplyNo"]);

            var validPrices = this.GetValidPrice(branchNo, supplyNo, itemNos);
            return validPrices;
        }



       public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo,Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // A missing key throws KeyNotFoundException and a non-string value throws
            // InvalidCastException; a null value passes through as null.
            var loginBranchNo = (string)queryParams["loginBranchNo"];
            // The base method takes itemNos first, then the to, from and login branches, so the
            // argument order differs from this method's signature.
            var schemePrices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return schemePrices;
        }

        public List<PriceDTO> GetSalePrice(string branchNo,  List<string> itemNos)
        {
            // Passes the items, the branch and the fixed code "2" to the shared lookup and returns
            // its list as is.
            var itemInfo = this.getItemPriceBase(itemNos, branchNo, "2");
            return itemInfo;
        }


    }
}
