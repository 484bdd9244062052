/*
 * Turns a caller's sort key into a LINQ expression that orders price-flow detail rows by one
 * column. The base class's ordering is taken first, and this override replaces it only when the
 * key matches one of its listed names. Keys come in pairs: an "old_" key selects an old_ column,
 * and the bare key selects the matching new_ column.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Bas;
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public partial class PXAppService : BaseSheetAppService<PXMasterDTO, PXDetailDTO, PXOrderDTO, t_pc_price_flow_master, Entity.t_pc_price_flow_detail>
    {
        /// <summary>
        /// Returns a key selector that is typed to object, so each case wraps its single column in
        /// an anonymous type rather than returning the raw value. The body is a plain lookup with
        /// no side effects, so it can be called any number of times.
        /// </summary>
        protected override Expression<Func<Entity.t_pc_price_flow_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback. It is what comes back for a null or empty key, and
            // for any key that no case below matches.
            Expression<Func<Entity.t_pc_price_flow_detail, object>> orderby = base.CreateDetailOrderByExpression(order);
            // This guard keeps null out of the switch. An empty string would match no case anyway,
            // so either way the base expression is returned unchanged.
            if (!string.IsNullOrEmpty(order))
            {
                // The string switch compares keys exactly, including case, so "Price" or "item_no
                // " falls through to the base ordering.
                switch (order)
                {
                    case "item_no": orderby = (Entity.t_pc_price_flow_detail e) => new { e.item_no }; break;
                    case "old_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price }; break;
                    // Key names do not follow column suffixes. "price" sorts by new_price,
                    // "sale_price" by new_price1 and "vip_price" by new_price2.
                    case "price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price }; break;
                    case "old_sale_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price1 }; break;
                    case "sale_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price1 }; break;
                    case "old_vip_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price2 }; break;
                    case "vip_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price2 }; break;
                    // The numbered VIP keys switch column families. "vip_price2" sorts by
                    // new_vip2, not new_price2, which "vip_price" already uses.
                    case "old_vip_price2": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_vip2 }; break;
                    case "vip_price2": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_vip2 }; break;
                    case "old_vip_price3": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_vip3 }; break;
                    case "vip_price3": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_vip3 }; break;
                    case "old_vip_price4": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_vip4 }; break;
                    case "vip_price4": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_vip4 }; break;
                    case "old_vip_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_vip5 }; break;
                    case "vip_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_vip5 }; break;
                    // "base_price" maps to new_price3, while "base_price1" through "base_price8"
                    // map to new_base1 through new_base8.
                    case "old_base_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price3 }; break;
                    case "base_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price3 }; break;
                    case "old_base_price1": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base1 }; break;
                    case "base_price1": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base1 }; break;
                    case "old_base_price2": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base2 }; break;
                    case "base_price2": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base2 }; break;
                    case "old_base_price3": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base3 }; break;
                    case "base_price3": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base3 }; break;
                    case "old_base_price4": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base4 }; break;
                    case "base_price4": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base4 }; break;
                    case "old_base_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base5 }; break;
                    case "base_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base5 }; break;
                    case "old_base_price6": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base6 }; break;
                    case "base_price6": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base6 }; break;
                    case "old_base_price7": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base7 }; break;
                    case "base_price7": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base7 }; break;
                    case "old_base_price8": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_base8 }; break;
                    case "base_price8": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_base8 }; break;
                    // The scheme pair is the only user of the price4 columns, for example
                    // "scheme_price" maps to new_price4.
                    case "old_scheme_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price4 }; break;
                    case "scheme_price": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price4 }; break;
                    // These two keys are the column names themselves, with no renamed alias.
                    case "old_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.old_price5 }; break;
                    case "new_price5": orderby = (Entity.t_pc_price_flow_detail e) => new { e.new_price5 }; break;
                }
            }
            // The result is a single-column selector, so keys that sort by more than one column
            // are not expressible here.
            return orderby;
        }
    }
}
