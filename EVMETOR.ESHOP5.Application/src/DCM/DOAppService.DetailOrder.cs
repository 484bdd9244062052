/*
 * Maps a sort-field name to a sort key for delivery-notice detail rows, in two forms: an
 * expression over the t_im_sheet_detail entity and a delegate over loaded DODetailDTO objects.
 * Each override first takes the base class's key, then replaces it only for the names its switch
 * recognises. The two lists differ, so a name such as sale_total, avg_rate or place_no has a key
 * only in the DTO form.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 交货通知单应用服务
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 通过字段名返回单据详情表排序表达式
        /// </summary>
        /// <param name="order">排序字段名</param>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<t_im_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback: a name matched by no case below, including null,
            // returns whatever the base produced.
            var expression = base.CreateDetailOrderByExpression(order);
            // Matching is exact and case-sensitive, so "Orgi_Price" misses every case and keeps
            // the base key.
            switch (order)
            {
                case "orgi_price": //原价
                    // Each key wraps the column in a one-member anonymous type, so the lambda body
                    // is an object-creation expression rather than a conversion of the field to
                    // object.
                    expression = e => new { e.orgi_price };
                    break;
                case "valid_price"://优惠价
                    expression = e => new { e.valid_price };
                    break;
                case "order_qty"://订货数量
                    expression = e => new { e.order_qty };
                    break;
                case "large_qty": //大包装数量
                    expression = e => new { e.large_qty };
                    break;
                case "tax": //税额
                    expression = e => new { e.tax };
                    break;
                // The three custom numeric columns are each sortable on their own, through
                // separate cases.
                case "num1": //自定义数字1
                    expression = e => new { e.num1 };
                    break;
                case "num2": //自定义数字2
                    expression = e => new { e.num2 };
                    break;
                case "num3":  //自定义数字3
                    expression = e => new { e.num3 };
                    break;
                case "sale_price": //销售单价
                    expression = e => new { e.sale_price };
                    break;
                // The two date columns are the only non-price, non-quantity keys in this entity
                // list.
                case "produce_date": //生产日期
                    expression = e => new { e.produce_date };
                    break;
                case "valid_date": //有效期至
                    expression = e => new { e.valid_date };
                    break;
            }
            // When no case matched, this is the unchanged base expression.
            return expression;
        }
        /// <summary>
        /// 通过字段名返回单据详情DTO排序表达式
        /// </summary>
        /// <param name="order">排序字段名</param>
        /// <returns></returns>
        protected override Func<DODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // As with the entity version, the base delegate stays in place unless a case below
            // overrides it.
            var func = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                // Unlike the entity switch, these lambdas return the property value itself, with
                // no anonymous-type wrapper.
                case "sale_price"://销售单价
                    func = new Func<DODetailDTO, object>(e => e.sale_price);
                    break;
                // sale_total, avg_rate, stock_type and the fields that follow have no case in the
                // entity switch, so they are sorted here on DTO values already in memory.
                case "sale_total"://销售金额
                    func = new Func<DODetailDTO, object>(e => e.sale_total);
                    break;
                case "large_qty"://大包装数量
                    func = new Func<DODetailDTO, object>(e => e.large_qty);
                    break;
                case "avg_rate"://平均折扣
                    func = new Func<DODetailDTO, object>(e => e.avg_rate);
                    break;
                case "stock_type"://出样库区
                    func = new Func<DODetailDTO, object>(e => e.stock_type);
                    break;
                case "item_barcode": //商品条码
                    func = new Func<DODetailDTO, object>(e => e.item_barcode);
                    break;
                case "produce_date"://生产日期
                    func = new Func<DODetailDTO, object>(e => e.produce_date);
                    break;
                case "valid_date"://有效期至
                    func = new Func<DODetailDTO, object>(e => e.valid_date);
                    break;
                case "valid_days"://有效期天数
                    func = new Func<DODetailDTO, object>(e => e.valid_days);
                    break;
                case "place_no"://货位号
                    func = new Func<DODetailDTO, object>(e => e.place_no);
                    break;
                case "place_name"://货位名称
                    func = new Func<DODetailDTO, object>(e => e.place_name);
                    break;
                // my_stock and other_stock are separate keys, so each side's stock sorts
                // independently.
                case "my_stock"://我方库存量
                    func = new Func<DODetailDTO, object>(e => e.my_stock);
                    break;
                case "other_stock"://对方库存量
                    func = new Func<DODetailDTO, object>(e => e.other_stock);
                    break;
                case "product_area"://产地
                    func = new Func<DODetailDTO, object>(e => e.product_area);
                    break;
                case "vip_price"://会员价
                    func = new Func<DODetailDTO, object>(e => e.vip_price);
                    break;
            }
            // An unmatched name returns the base delegate, the same fallback rule as the entity
            // expression above.
            return func;
        }

    }
}
