/*
 * Maps sort-column names to orderings for sheet detail rows in three forms: an expression over the
 * t_im_sheet_detail entity, a delegate over DIDetailDTO objects, and a SQL "order by" clause
 * string. It also builds a DIItemDTO from a DistinctInnerItemInfo, looking up the item class name
 * through the repository. Each ordering method asks the base class first and then replaces the
 * result for the names it knows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using System.Data.Entity;
using EVMETOR.ESHOP5.Common;
using System.Data.SqlClient;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail> 
    {
        /// <summary>
        /// Returns the entity sort key for the given column name; names outside the switch keep
        /// whatever the base class returned.
        /// </summary>
        protected override Expression<Func<t_im_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Calling the base first is what gives unlisted names such as "item_no" a key; without
            // it they would get null.
            Expression<Func<t_im_sheet_detail, object>> funcOrderBy = base.CreateDetailOrderByExpression(order);
            // Matching is exact and case-sensitive, so "Tax" does not select d.tax and falls
            // through to the base result.
            switch (order)
            {
                case "orgi_price":
                    funcOrderBy = d => d.orgi_price;
                    break;
                case "valid_price":
                    funcOrderBy = d => d.valid_price;
                    break;
                case "order_qty":
                    funcOrderBy = d => d.order_qty;
                    break;
                case "large_qty":
                    funcOrderBy = d => d.large_qty;
                    break;
                case "tax":
                    funcOrderBy = d => d.tax;
                    break;
                case "num1":
                    funcOrderBy = d => d.num1;
                    break;
                case "num2":
                    funcOrderBy = d => d.num2;
                    break;
                case "num3":
                    funcOrderBy = d => d.num3;
                    break;
                case "sale_price":
                    funcOrderBy = d => d.sale_price;
                    break;
                case "produce_date":
                    funcOrderBy = d => d.produce_date;
                    break;
                case "valid_date":
                    funcOrderBy = d => d.valid_date;
                    break;
            }

            return funcOrderBy;
        }

        /// <summary>
        /// Returns the DTO sort key for the given column name. Its names differ from the entity
        /// version: sale_total, avg_rate, my_stock, other_stock and place_name appear only here,
        /// and orgi_price and the num fields only there.
        /// </summary>
        protected override Func<DIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // As in the entity version, names outside the switch keep the base delegate.
            Func<DIDetailDTO, object> funcOrderBy = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    funcOrderBy = e => e.sale_price;
                    break;
                case "sale_total":
                    funcOrderBy = e => e.sale_total;
                    break;
                case "large_qty":
                    funcOrderBy = e => e.large_qty;
                    break;
                case "avg_rate":
                    funcOrderBy = e => e.avg_rate;
                    break;
                case "stock_type":
                    funcOrderBy = e => e.stock_type;
                    break;
                case "item_barcode":
                    funcOrderBy = e => e.item_barcode;
                    break;
                case "produce_date":
                    funcOrderBy = e => e.produce_date;
                    break;
                case "valid_date":
                    funcOrderBy = e => e.valid_date;
                    break;
                case "valid_days":
                    funcOrderBy = e => e.valid_days;
                    break;
                case "place_no":
                    funcOrderBy = e => e.place_no;
                    break;
                case "place_name":
                    funcOrderBy = e => e.place_name;
                    break;
                case "my_stock":
                    funcOrderBy = e => e.my_stock;
                    break;
                case "other_stock":
                    funcOrderBy = e => e.other_stock;
                    break;
                case "product_area":
                    funcOrderBy = e => e.product_area;
                    break;
            }

            return funcOrderBy;
        }

        /// <summary>
        /// Builds the text of an "order by" clause; the aliases detail, barcode, cls and brand must
        /// exist in the query it is appended to.
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string funcOrderBy = string.Empty;
            string asc_str = string.Empty;
            // A null or empty name becomes "row_id", so order is never empty afterwards and the
            // check below always passes.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;

            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // Sorting by size_group uses the detail row order, the same as row_id.
                    case "size_group":
                        asc_str = "detail.row_id";
                        break;
                    case "flow_id":
                        asc_str = "detail.flow_id";
                        break;
                    case "sheet_no":
                        asc_str = "detail.sheet_no";
                        break;
                    case "item_no":
                        asc_str = "detail.item_no";
                        break;
                    case "item_barcode":
                        asc_str = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        asc_str = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        asc_str = "brand.item_brandname";
                        break;
                    case "color_id":
                        asc_str = "barcode.color_id";
                        break;
                    case "size_id":
                        asc_str = "barcode.size_id";
                        break;
                    default :
                        // Any other name is put into the SQL as typed only when it matches a
                        // single identifier with an optional one-level prefix; "detail.tax" or
                        // "tax" passes, while "tax desc" or "a.b.c" fails and falls back to
                        // detail.row_id.
                        asc_str = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_]*(\.[A-Za-z_][A-Za-z0-9_]*)?$") ? order : "detail.row_id";
                        break;
                }
            }

            // With order "item_no" and asc false this yields "order by detail.item_no desc"; with
            // order null and asc true it yields "order by detail.row_id asc".
            funcOrderBy = string.Format("order by {0} {1}", asc_str, asc ? "asc" : "desc");
            return funcOrderBy;
        }

        /// <summary>
        /// Copies the item fields into a DIItemDTO. Some names change on the way: purchase_spec
        /// goes to spec, purchase_tax to tax, and avg_cost to cost_price.
        /// </summary>
        protected override DIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // Projects matching class rows to DTOs that carry only item_clsname.
            IQueryable<DIDetailDTO> iqueryItemCls = Repository.t_bd_item_cls.Where(d => d.item_clsno ==  item.item_clsno).Select(d => new DIDetailDTO() { 
                item_clsname = d.item_clsname
            });
            // Each call runs one repository query for the item's class number.
            List<DIDetailDTO> iqueryItemClsBox = iqueryItemCls.ToList();
            // item_clsname is the first matching class name, or null when no class row has this
            // number.
            DIItemDTO itemDTO = new DIItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                item_clsname = iqueryItemClsBox.Select(c => c.item_clsname).FirstOrDefault(),
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                product_area = item.product_area,
                valid_days = item.valid_days,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            return itemDTO;
        }

    }
}
