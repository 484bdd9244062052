/*
 * Supplies the sales-order service's detail-row sort keys and refreshes a reference item's stock
 * quantity. Two overrides map a sort name to a selector, one as an expression over the stored
 * detail entity and one as a delegate over the detail DTO. Each starts from the base class's
 * selector and replaces it only for the names it lists. A private helper bracket-quotes a possibly
 * dotted SQL name.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// Reads the branch from the caller's query parameters rather than using loginBranchNo, so
        /// the quantity shown is for the branch the query asked about. If the "branchNo" key is
        /// absent, an empty string is passed on to getBranchStockQty.
        /// </summary>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            // Overwrites obj.stock_qty in place; nothing is returned.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// Builds the sort key for t_wm_sheet_detail as an expression tree rather than a delegate,
        /// so the ordering can be handed to a query provider instead of running in memory.
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback: any order name not matched below, including one
            // that differs only in letter case, keeps whatever the base class chose.
            Expression<Func<t_wm_sheet_detail, object>> orderBy = base.CreateDetailOrderByExpression(order);
            // Matching is exact and case-sensitive on the string, so "Sale_Price" falls through to
            // the base selector.
            switch (order)
            {
                case "orgi_price":
                    orderBy = m => m.orgi_price;
                    break;
                case "valid_price":
                    orderBy = m => m.valid_price;
                    break;
                case "order_qty":
                    orderBy = m => m.order_qty;
                    break;
                case "large_qty":
                    orderBy = m => m.large_qty;
                    break;
                case "tax":
                    orderBy = m => m.tax;
                    break;
                case "cost_price":
                    orderBy = m => m.cost_price;
                    break;
                case "send_qty":
                    orderBy = m => m.send_qty;
                    break;
                case "sale_price":
                    orderBy = m => m.sale_price;
                    break;
                case "num1":
                    orderBy = m => m.num1;
                    break;
                case "come_num":
                    orderBy = m => m.come_num;
                    break;
                case "produce_date":
                    orderBy = m => m.produce_date;
                    break;
                case "valid_date":
                    orderBy = m => m.valid_date;
                    break;
            }
            // Every selector is typed to object, so numeric and date members are boxed into a
            // common key type.
            return orderBy;
        }

        /// <summary>
        /// Delegate counterpart for ordering SODetailDTO lists in memory. It recognises more names
        /// than the entity version, such as sale_amt, item_brandname and place_name, since these
        /// appear on the DTO.
        /// </summary>
        protected override Func<SODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // As with the entity version, unmatched names keep the base class's delegate.
            Func<SODetailDTO, object> orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    orderBy = m => m.sale_price;
                    break;
                case "valid_price":
                    orderBy = m => m.valid_price;
                    break;
                case "sale_amt":
                    orderBy = m => m.sale_amt;
                    break;
                case "send_qty":
                    orderBy = m => m.send_qty;
                    break;
                case "send_amt":
                    orderBy = m => m.send_amt;
                    break;
                case "stock_type":
                    orderBy = m => m.stock_type;
                    break;
                case "item_barcode":
                    orderBy = m => m.item_barcode;
                    break;
                case "num1":
                    orderBy = m => m.num1;
                    break;
                case "total_qty":
                    orderBy = m => m.total_qty;
                    break;
                case "orgi_price":
                    orderBy = m => m.orgi_price;
                    break;
                case "orgi_amt":
                    orderBy = m => m.orgi_amt;
                    break;
                case "item_clsno":
                    orderBy = m => m.item_clsno;
                    break;
                case "item_clsname":
                    orderBy = m => m.item_clsname;
                    break;
                case "item_brand":
                    orderBy = m => m.item_brand;
                    break;
                case "item_brandname":
                    orderBy = m => m.item_brandname;
                    break;
                case "main_supcust":
                    orderBy = m => m.main_supcust;
                    break;
                case "product_area":
                    orderBy = m => m.product_area;
                    break;
                case "produce_date":
                    orderBy = m => m.produce_date;
                    break;
                case "valid_date":
                    orderBy = m => m.valid_date;
                    break;
                case "stock_qty":
                    orderBy = m => m.stock_qty;
                    break;
                case "base_price":
                    orderBy = m => m.base_price;
                    break;
                case "presell_qty":
                    orderBy = m => m.presell_qty;
                    break;
                case "valid_days":
                    orderBy = m => m.valid_days;
                    break;
                case "place_no":
                    orderBy = m => m.place_no;
                    break;
                case "place_name":
                    orderBy = m => m.place_name;
                    break;
                case "package_ratio":
                    orderBy = m => m.package_ratio;
                    break;
            }
            return orderBy;
        }

        /// <summary>
        /// Quotes each dot-separated part of a name as a bracketed identifier. For example, "dbo.
        /// sheet]a" gives "[dbo].[sheet]]a]": each part is trimmed, and any "]" is doubled so that
        /// it cannot end the bracket early.
        /// </summary>
        private static string QuoteSqlName(string name)
        {
            // An empty part is not removed, so "a..b" becomes "[a].[].[b]".
            return string.Join(".", name.Split('.').Select(p => "[" + p.Trim().Replace("]", "]]") + "]"));
        }

    }
}
