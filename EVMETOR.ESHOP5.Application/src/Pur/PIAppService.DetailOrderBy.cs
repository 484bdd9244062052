/*
 * Adapts the purchase business service for one sheet type by choosing sort keys for detail rows
 * and by building item DTOs from item data. Both order-by methods first take the base class's
 * choice for the given column name and replace it only when the name matches a column handled
 * here, so any other name keeps the base result. The first builds an expression over the detail
 * entity for use in queries, while the second builds a plain delegate for sorting detail DTOs
 * already in memory. Item conversion copies item fields into a new DTO, then fills package ratio,
 * brand name and class name through three separate repository lookups.
 */
namespace EVMETOR.ESHOP5.Application.Pur
{
    using EVMETOR.ESHOP5.Application.Core;
    using EVMETOR.ESHOP5.Entity;
    using System;
    using System.Linq;
    using System.Linq.Expressions;

    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        protected override Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is the fallback: an order string matching none of the cases below,
            // including a difference in letter case, is returned unchanged.
            Expression<Func<t_pm_sheet_detail, object>> expression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each key is wrapped in a one-member anonymous object, so the lambda yields a
                    // reference value without boxing the column itself.
                    expression = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    expression = e => new { e.valid_price };
                    break;
                case "order_qty":
                    expression = e => new { e.order_qty };
                    break;
                case "large_qty":
                    expression = e => new { e.large_qty };
                    break;
                case "tax":
                    expression = e => new { e.tax };
                    break;
                case "send_qty":
                    expression = e => new { e.send_qty };
                    break;
                case "sale_price":
                    expression = e => new { e.sale_price };
                    break;
                case "come_num":
                    expression = e => new { e.come_num };
                    break;
                case "produce_date":
                    expression = e => new { e.produce_date };
                    break;
                case "valid_date":
                    expression = e => new { e.valid_date };
                    break;
            }
            return expression;
        }

        protected override Func<PIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Same fallback rule as the entity version, but the column set differs; for example
            // "tax" is handled only there and "sale_total" only here.
            Func<PIDetailDTO, object> func = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    func = e => e.sale_price;
                    break;
                case "sale_total":
                    func = e => e.sale_total;
                    break;
                case "send_qty":
                    func = e => e.send_qty;
                    break;
                case "send_amt":
                    func = e => e.send_amt;
                    break;
                case "avg_rate":
                    func = e => e.avg_rate;
                    break;
                case "stock_type":
                    func = e => e.stock_type;
                    break;
                case "item_barcode":
                    // The cast reads item_barcode as declared on BaseBusinessDetailDTO, not any
                    // same-named member PIDetailDTO may declare itself.
                    func = e => ((BaseBusinessDetailDTO)e).item_barcode;
                    break;
                case "produce_date":
                    func = e => e.produce_date;
                    break;
                case "valid_date":
                    func = e => e.valid_date;
                    break;
                case "po_large_qty":
                    func = e => e.po_large_qty;
                    break;
                case "po_real_qty":
                    func = e => e.po_real_qty;
                    break;
                case "po_price":
                    func = e => e.po_price;
                    break;
                case "po_send_qty":
                    func = e => e.po_send_qty;
                    break;
                case "valid_days":
                    func = e => e.valid_days;
                    break;
                case "place_no":
                    func = e => e.place_no;
                    break;
                case "place_name":
                    func = e => e.place_name;
                    break;
                case "package_ratio":
                    func = e => e.package_ratio;
                    break;
            }
            return func;
        }

        protected override PIItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            // A missing item price becomes 0, so a null price yields 0 and 12.5 stays 12.5; spec
            // and tax come from the purchase fields and cost_price from avg_cost.
            PIItemDTO dto = new PIItemDTO {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price.HasValue ? item.item_price.GetValueOrDefault() : new decimal?(0M),
                spec = item.purchase_spec,
                tax = item.purchase_tax,
                unit_no = item.unit_no,
                valid_days = item.valid_days,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.avg_cost,
                sale_price = item.sale_price,
                combine_sta = item.combine_sta,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name
            };
            // Package ratio is read from the first item record whose item_no equals the one just
            // copied into the DTO.
            dto.package_ratio = (from p in base.Repository.t_bd_item_info
                where p.item_no == dto.item_no
                select p).FirstOrDefault<t_bd_item_info>().package_ratio;
            // The brand is matched on the item's brand code, and only its name is selected, so no
            // match leaves item_brandname null.
            dto.item_brandname = (from p in base.Repository.t_bd_item_brand
                where p.item_brand == item.item_brand
                select p.item_brandname).FirstOrDefault();
            // The class name is looked up by class number in the same way, giving null when no
            // class matches.
            dto.item_clsname = (from p in base.Repository.t_bd_item_cls
                where p.item_clsno == item.item_clsno
                select p.item_clsname).FirstOrDefault();
            return dto;
        }
    }
}
