/*
 * Builds the sort orders for detail rows of this sheet service in three forms: a LINQ expression
 * over the detail entity, a delegate over detail DTOs, and a SQL "order by" clause string. The
 * first two start from the base class's ordering and replace it only for the column keys listed
 * here. Any other key keeps the base result unchanged. The SQL form maps keys to alias-qualified
 * columns and checks any unlisted key against an identifier pattern before using it.
 */
using System;
using System.Linq.Expressions;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO,
        IODetailDTO,
        IOOrderDTO,
        IOItemDTO,
        BaseBarcodeQtyDTO,
        t_im_sheet_master,
        t_im_sheet_detail>
    {
        protected override Expression<Func<t_im_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base ordering is the fallback, and the default case leaves it in place. Each
            // listed key overrides it even if the base also handles that key.
            var orderBy = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each case sorts on one column of the entity, wrapped in a one-member
                    // anonymous object so that it fits the object-returning expression type.
                    orderBy = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    orderBy = e => new { e.valid_price };
                    break;
                case "order_qty":
                    orderBy = e => new { e.order_qty };
                    break;
                case "large_qty":
                    orderBy = e => new { e.large_qty };
                    break;
                case "tax":
                    orderBy = e => new { e.tax };
                    break;
                case "num1":
                    orderBy = e => new { e.num1 };
                    break;
                case "num2":
                    orderBy = e => new { e.num2 };
                    break;
                case "num3":
                    orderBy = e => new { e.num3 };
                    break;
                case "sale_price":
                    orderBy = e => new { e.sale_price };
                    break;
                case "produce_date":
                    orderBy = e => new { e.produce_date };
                    break;
                case "valid_date":
                    orderBy = e => new { e.valid_date };
                    break;
                default:
                    break;
            }
            return orderBy;

        }

        protected override Func<IODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // The same override scheme as the entity version, but the delegate runs in memory on
            // DTOs. This lets it sort on DTO fields such as sale_total, my_stock or other_stock.
            var orderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    orderBy = e => e.sale_price;
                    break;
                case "sale_total":
                    orderBy = e => e.sale_total;
                    break;
                case "large_qty":
                    orderBy = e => e.large_qty;
                    break;
                case "avg_rate":
                    orderBy = e => e.avg_rate;
                    break;
                case "stock_type":
                    orderBy = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderBy = e => e.item_barcode;
                    break;
                case "my_stock":
                    orderBy = e => e.my_stock;
                    break;
                case "other_stock":
                    orderBy = e => e.other_stock;
                    break;
                case "product_area":
                    orderBy = e => e.product_area;
                    break;
                default:
                    break;
            }
            return orderBy;

        }

        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderby = string.Empty;
            string sortItem = string.Empty;
            // A null or empty key becomes "row_id", so the clause always gets a sort column.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // Size-group sorting uses row order, so rows keep the sequence in which they
                    // were entered.
                    case "size_group":
                        sortItem = "detail.row_id";
                        break;
                    case "flow_id":
                        sortItem = "detail.flow_id";
                        break;
                    case "sheet_no":
                        sortItem = "detail.sheet_no";
                        break;
                    case "item_no":
                        sortItem = "detail.item_no";
                        break;
                    // Listed keys map to columns under the aliases detail, barcode, cls and brand.
                    // The query that appends this clause must define those aliases.
                    case "item_barcode":
                        sortItem = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        sortItem = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        sortItem = "brand.item_brandname";
                        break;
                    case "color_id":
                        sortItem = "barcode.color_id";
                        break;
                    case "size_id":
                        sortItem = "barcode.size_id";
                        break;
                    default:
                        // Only a bare identifier or one alias-qualified identifier is passed
                        // through as given. For example, "sale_price" and "detail.tax" are kept as
                        // they are, while "tax desc" or "a;b" fall back to "detail.row_id".
                        sortItem = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }
            // For example, order "item_no" with asc false yields "order by detail.item_no desc".
            orderby = string.Format("order by {0} {1}", sortItem, asc ? "asc" : "desc");
            return orderby;
        }

    }
}
