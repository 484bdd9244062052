/*
 * Maps a sort column name to a key selector for sheet detail rows, with one version for entity
 * queries and one for detail DTOs already in memory, and builds a base filter list for item
 * lookups. Both sort methods first take the base class's selector and replace it only when the
 * name matches one of their own cases, so unmatched names keep the inherited behaviour. The two
 * case lists differ: "sale_amt" has a DTO selector but no entity selector, while "order_qty" has
 * only an entity selector.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {

        /// <summary>
        /// 定义从表排序逻辑
        /// </summary>
        /// <param name="order">排序列名称</param>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Start from the inherited selector so that any column name not listed below still
            // sorts the way the base class defines it.
            var expr = base.CreateDetailOrderByExpression(order);

            // Matching is an exact, case-sensitive string comparison, so "Tax" does not reach the
            // "tax" case and the base selector is kept.
            switch (order)
            {
                case "orgi_price":
                    // Each case wraps the chosen column in a one-member anonymous object rather
                    // than returning the raw value, and every case below follows the same pattern.
                    expr = e => new { orgi_price = e.orgi_price };
                    break;
                case "valid_price":
                    expr = e => new { valid_price = e.valid_price };
                    break;
                case "order_qty":
                    expr = e => new { order_qty = e.order_qty };
                    break;
                case "large_qty":
                    expr = e => new { large_qty = e.large_qty };
                    break;
                case "tax":
                    expr = e => new { tax = e.tax };
                    break;
                case "cost_price":
                    expr = e => new { cost_price = e.cost_price };
                    break;
                case "send_qty":
                    expr = e => new { send_qty = e.send_qty };
                    break;
                case "sale_price":
                    expr = e => new { sale_price = e.sale_price };
                    break;
                case "num1":
                    expr = e => new { num1 = e.num1 };
                    break;
                case "come_num":
                    expr = e => new { come_num = e.come_num };
                    break;
                case "produce_date":
                    expr = e => new { produce_date = e.produce_date };
                    break;
                case "valid_date":
                    expr = e => new { valid_date = e.valid_date };
                    break;

            }
            // Returns the base expression unchanged when no case matched, including when order is
            // null.
            return expr;
        }
        protected override Func<SSDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Same fallback scheme as the entity version, but the result is a compiled delegate
            // used on DTO lists, not an expression tree.
            var act = base.CreateDetailDTOOrderBy(order);

            // The cases return the property value itself, not an anonymous wrapper. Several names
            // here, such as "item_barcode" and "place_name", have no case in the entity switch.
            switch (order)
            {
                case "sale_price":
                    act = e => e.sale_price;
                    break;
                case "valid_price":
                    act = e => e.valid_price;
                    break;
                case "sale_amt":
                    act = e => e.sale_amt;
                    break;
                case "send_qty":
                    act = e => e.send_qty;
                    break;
                case "item_barcode":
                    act = e => e.item_barcode;
                    break;
                case "stock_type":
                    act = e => e.stock_type;
                    break;
                case "num1":
                    act = e => e.num1;
                    break;
                case "total_qty":
                    act = e => e.total_qty;
                    break;
                case "orgi_price":                 
                    act = e => e.orgi_price;    
                    break;
                case "orgi_amt":
                    act = e => e.orgi_amt;
                    break;
                case "item_clsno":
                    act = e => e.item_clsno;
                    break;
                case "item_clsname":
                    act = e => e.item_clsname;
                    break;
                case "item_brand":
                    act = e => e.item_brand;
                    break;
                case "item_brandname":
                    act = e => e.item_brandname;
                    break;
                case "main_supcust":
                    act = e => e.main_supcust;
                    break;
                case "base_price":
                    act = e => e.base_price;
                    break;
                case "place_no":
                    act = e => e.place_no;
                    break;
                case "place_name":
                    act = e => e.place_name;
                    break;
                case "package_ratio":
                    act = e => e.package_ratio;
                    break;

                   
            }
            // For example, "order_qty" matches nothing here, so DTO sorting uses the base delegate
            // even though the entity query has its own selector for that column.
            return act;
        }

        private List<Expression<Func<InnerItemInfo, bool>>> CreateBaseWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Callers receive a list of predicates so further conditions can be appended before
            // they are applied together.
            var whereExprList = new List<Expression<Func<InnerItemInfo, bool>>>();



            // Drops items whose sale_flag is "1" or "2"; items with any other flag value remain.
            whereExprList.Add(t => t.sale_flag != "1" && t.sale_flag != "2");


            // At this point the list holds just the single sale_flag condition and does not read
            // dicQueryParams.
            return whereExprList;
        }
    }
}
