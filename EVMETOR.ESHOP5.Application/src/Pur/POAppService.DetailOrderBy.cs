/*
 * Maps a sort-field name to a key selector for purchase order detail rows. One method returns a
 * compiled delegate over detail DTOs; the other returns an expression tree over detail entity
 * rows. The two field lists overlap only in part: sale_price, send_qty and produce_date appear in
 * both. Any name not listed in a switch is handed to the base class override.
 */
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, 
        BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {

        #region 重写排序字段

        /// <summary>
        /// 重写明细表dto排序
        /// </summary>
        /// <param name="order">排序字段</param>
        /// <returns></returns>
        protected override Func<PODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Names are matched exactly and case-sensitively, so "Sale_Price" matches no case and
            // goes to the base method.
            switch (order)
            {
                case "sale_price":
                    return d => d.sale_price;
                case "sale_total":
                    return d => d.sale_total;
                case "send_qty":
                    return d => d.send_qty;
                case "stock_type":
                    return d => d.stock_type;
                case "item_barcode":
                    return d => d.item_barcode;
                case "produce_date":
                    return d => d.produce_date;
                case "place_no":
                    return d => d.place_no;
                case "place_name":
                    return d => d.place_name;
                case "package_ratio":
                    return d => d.package_ratio;
                case "item_clsname":
                    return d => d.item_clsname;
                case "stock_qty":
                    return d => d.stock_qty;
            }
            // Unlisted names, and a null order (which matches no case label), are resolved by the
            // base class.
            return base.CreateDetailDTOOrderBy(order);
        }
        /// <summary>
        /// Returns an expression tree rather than a delegate, giving the caller the selector as
        /// data instead of compiled code.
        /// </summary>
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            switch (order)
            {
                case "orgi_price":
                    // Each key is wrapped in a single-member anonymous object, so the body is a
                    // new-expression rather than a conversion of the field to object.
                    return e => new { e.orgi_price };
                case "valid_price":
                    return e => new { e.valid_price };
                case "order_qty":
                    return e => new { e.order_qty };
                case "large_qty":
                    return e => new {e.large_qty};
                case "tax":
                    return e => new { e.tax };
                case "send_qty":
                    return e => new { e.send_qty };
                case "sale_price":
                    return e => new { e.sale_price };
                case "come_num":
                    return e => new { e.come_num };
                case "produce_date":
                    return e => new { e.produce_date };
                case "valid_date":
                    return e => new { e.valid_date };
            }
            // Fields such as sale_total, which are sortable only on the DTO, reach this base call.
            return base.CreateDetailOrderByExpression(order);
        }
        #endregion
    }
}
