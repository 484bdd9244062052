/*
 * Supplies the purchase-order service's item-validation and price-lookup rules: a sort-key builder
 * for sheet-master queries, filters that split item records into purchasable and rejected ones,
 * and thin wrappers over base-class price lookups. Each validity filter requires item_stock "1", a
 * combine_sta other than "1" and a sale_flag other than "2". The list-based filters also drop
 * combine_sta "P", and the queryable filter also requires status "1". Rejection reasons come back
 * as text holding HTML breaks, through ref parameters rather than exceptions.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlTypes;
using System.Dynamic;
using System.Linq;
using System.Net.Mail;
using System.Web;


using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO, RODetailDTO, ROOrderDTO, ROItemDTO,BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
         
    {
        #region 公共接口

        /// <summary>
        /// Maps the client's sort and order fields onto a key selector for t_im_sheet_master.
        /// Missing fields default to sheet_no descending, and asc is true only for the exact string
        /// "asc", so "ASC" sorts descending.
        /// </summary>
        protected Expression<Func<t_im_sheet_master, object>> CreateDIOrderByExpressionByVoucher(Newtonsoft.Json.Linq.JObject data, out bool asc)
        {
            Expression<Func<t_im_sheet_master, object>> sortExpression = null;
            String sidx = data["sort"] != null ? data["sort"].ToObject<string>() : "sheet_no";
            String sord = data["order"] != null ? data["order"].ToObject<string>() : "desc";
            asc = (sord == "asc");
            if (!string.IsNullOrEmpty(sidx))
            {
                switch (sidx)
                {
                    case "sheet_no":
                        sortExpression = e => e.sheet_no;
                        break;
                    case "order_status":
                        sortExpression = e => e.order_status;
                        break;
                    case "work_date":
                        // work_date is wrapped in an anonymous type, while the other keys are
                        // selected directly.
                        sortExpression = e => new { e.work_date };
                        break;
                    case "branch_name":
                        // The name columns sort by the branch code, not by a name.
                        sortExpression = e => e.branch_no;
                        break;
                    case "d_branch_name":
                        sortExpression = e => e.d_branch_no;
                        break;
                    // An unrecognised column leaves the selector null, as does an empty sort
                    // string, so callers must handle a null return.
                    default:
                        break;
                }
            }
            return sortExpression;
        }

        protected override IQueryable<InnerItemInfo> GetValidQueryableItems(IQueryable<InnerItemInfo> items)
        {
            // The query is only composed here; it runs when the caller enumerates it.
            return items = items.Where(e => e.status == "1").Where(e => e.item_stock == "1" && e.combine_sta != "1").Where(e => e.sale_flag != "2");
        }

        /// <summary>
        /// Collects rejected items into one message grouped by reason. It always returns true, so
        /// callers must check whether msg is empty to learn if anything was rejected.
        /// </summary>
        protected override bool GetInValidQueryableItems(IQueryable<InnerItemInfo> items, ref string msg)
        {
            items = items.Where(e => e.status != "1" || (e.item_stock != "1" && e.combine_sta != "1") || e.sale_flag == "2");
            // ToList runs the query once, so the count and the loop see the same snapshot.
            List<InnerItemInfo> invalidItems = items.ToList();
            if (invalidItems.Count <= 0)
            {
                msg = string.Empty;
            }
            else
            {
                string msg_1 = string.Empty;
                string msg_2 = string.Empty;
                string msg_3 = string.Empty;
                string msg_4 = string.Empty;
                msg = string.Empty;
                foreach (InnerItemInfo item in invalidItems)
                {
                    // The else-if chain puts each item only in the first group it matches: status
                    // first, then stock/bundle, then sale_flag "2", then "3".
                    if (item.status != "1")
                    {
                        if (string.IsNullOrWhiteSpace(msg_1))
                        {
                            msg_1 = "<br>不允许采购：";
                        }
                        // Every item number is followed by a comma, e.g. items A1 and B2 give the
                        // heading plus "A1,B2,".
                        msg_1 += string.Format("{0},", item.item_no);
                    }
                    else if (item.item_stock != "1" && item.combine_sta != "1")
                    {
                        if (string.IsNullOrWhiteSpace(msg_2))
                        {
                            msg_2 = "<br>不管理库存并且非捆绑商品：";
                        }
                        msg_2 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "2")
                    {
                        if (string.IsNullOrWhiteSpace(msg_4))
                        {
                            msg_4 = "<br>已淘汰：";
                        }
                        msg_4 += string.Format("{0},", item.item_no);
                    }
                    else if (item.sale_flag == "3")
                    {
                        if (string.IsNullOrWhiteSpace(msg_3))
                        {
                            msg_3 = "<br>已停购：";
                        }
                        msg_3 += string.Format("{0},", item.item_no);
                    }
                }
                // Substring drops the final trailing comma before a full stop is appended. Groups
                // are emitted in msg_1, msg_2, msg_3, msg_4 order, so the sale_flag "3" group
                // precedes the "2" group even though it is tested later.
                if (!string.IsNullOrWhiteSpace(msg_1))
                {
                    msg_1 = msg_1.Substring(0, msg_1.Length - 1);
                    msg += string.Concat(msg_1, "。");
                }
                if (!string.IsNullOrWhiteSpace(msg_2))
                {
                    msg_2 = msg_2.Substring(0, msg_2.Length - 1);
                    msg += string.Concat(msg_2, "。");
                }
                if (!string.IsNullOrWhiteSpace(msg_3))
                {
                    msg_3 = msg_3.Substring(0, msg_3.Length - 1);
                    msg += string.Concat(msg_3, "。");
                }
                if (!string.IsNullOrWhiteSpace(msg_4))
                {
                    msg_4 = msg_4.Substring(0, msg_4.Length - 1);
                    msg += string.Concat(msg_4, "。");
                }
            }
            return true;
        }

        /// <summary>
        /// Returns the number of valid items, with 0 meaning failure and msg holding the reason.
        /// validItems is always assigned and is empty on failure.
        /// </summary>
        protected override int ValidateItems(List<InnerItemInfo> items, string itemNo, out List<InnerItemInfo> validItems, ref string msg)
        {
            validItems = new List<InnerItemInfo>();
            // A null list is treated the same as an empty one.
            var queryItems = items ?? new List<InnerItemInfo>();
            if (queryItems.Count == 0)
            {
                msg = string.Format("商品【{0}】不存在或无效！", itemNo);
                return 0;
            }

            // Only a single match gets a specific reason. With several matches these checks are
            // skipped and the filter below decides.
            if (queryItems.Count == 1)
            {
                var current = queryItems.First();
                if (current.status != "1")
                {
                    msg = string.Format("商品【{0}】不允许采购！", itemNo);
                    return 0;
                }
                if (current.item_stock != "1" || current.combine_sta == "1")
                {
                    msg = string.Format("商品【{0}】不管理库存或者为捆绑商品，禁止发生采购业务！", itemNo);
                    return 0;
                }
                if (current.sale_flag == "2")
                {
                    msg = string.Format("商品【{0}】已淘汰，禁止发生任何业务！", itemNo);
                    return 0;
                }

            }

            // Status is not tested here, and combine_sta "P" is also excluded. A lone item with
            // combine_sta "P" therefore passes the checks above but ends here with the generic
            // message.
            validItems = queryItems.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();

            if (validItems.Count == 0)
            {
                msg = "没有符合条件的商品！";
                return 0;
            }
            return validItems.Count;
        }

        protected override List<InnerItemInfo> GetValidItems(List<InnerItemInfo> items)
        {
            // Same predicate as ValidateItems but with no messages. Enumerable.Where throws if
            // items is null.
            var allItems = items.Where(e => e.sale_flag != "2" && e.item_stock == "1" && e.combine_sta != "1" && e.combine_sta != "P").ToList();
            return allItems;
        }

        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // supplyNo must be present in queryParams. The dictionary indexer throws on a missing
            // key, and the dynamic cast throws at run time if the value is not a string.
            string supplyNo = (string)(dynamic)queryParams["supplyNo"];
            List<PriceDTO> validPrices = base.GetValidPrice(branchNo, supplyNo, itemNos);
            return validPrices;
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // loginBranchNo is read the same way. The base call takes the item list first, so its
            // argument order differs from this method's parameters.
            string loginBranchNo = (string)(dynamic)queryParams["loginBranchNo"];

            List<PriceDTO> schemePrices = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, loginBranchNo);
            return schemePrices;
        }

        public List<PriceDTO> GetSalePrice(string branchNo, List<string> itemNos)
        {
            // Delegates to getItemPriceBase with the fixed argument "2" and no supplier or scheme
            // context.
            List<PriceDTO> salePrices = this.getItemPriceBase(itemNos, branchNo, "2");
            return salePrices;
        }

        #endregion
    }
}
