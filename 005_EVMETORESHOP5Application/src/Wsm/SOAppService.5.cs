using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Filter;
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
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            // With no "branchNo" key the stock lookup runs with an empty branch number. The
            // dynamic cast lets Convert.ToString pick its overload from the value's runtime type.
            var branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString((dynamic)queryParams["branchNo"]) : "";
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
        }

        /// <summary>
        /// SQL-side sort keys for detail rows. Any key not listed keeps the expression from the
        /// base class.
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            Expression<Func<t_wm_sheet_detail, object>> orderBy = base.CreateDetailOrderByExpression(order);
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
            return orderBy;
        }

        /// <summary>
        /// In-memory sort keys for detail DTOs. This list differs from the entity list above, so a
        /// key added to one is not picked up by the other.
        /// </summary>
        protected override Func<SODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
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
        /// Builds an "order by" clause for the SQL detail query. The aliases detail, barcode, cls
        /// and brand must match the aliases in that query's joins.
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string orderStr = string.Empty;
            string orderField = string.Empty;
            // A missing sort key falls back to row_id, so the clause always has a field.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // size_group has no column of its own here and sorts by row id.
                    case "size_group":
                        orderField = "detail.row_id";
                        break;
                    case "flow_id":
                        orderField = "detail.flow_id";
                        break;
                    case "sheet_no":
                        orderField = "detail.sheet_no";
                        break;
                    case "item_no":
                        orderField = "detail.item_no";
                        break;
                    case "item_barcode":
                        orderField = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        orderField = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        orderField = "brand.item_brandname";
                        break;
                    case "color_id":
                        orderField = "barcode.color_id";
                        break;
                    case "size_id":
                        orderField = "barcode.size_id";
                        break;
                    default:
                        // Any other key goes into the SQL text as an identifier: each
                        // dot-separated part is trimmed, wrapped in brackets and has "]" doubled,
                        // so "detail.sale_price" becomes "[detail].[sale_price]" and "a]b" becomes
                        // "[a]]b]".
                        orderField = QuoteSqlName(order);
                        break;
                }
            }
            orderStr = string.Format("order by {0} {1}", orderField, asc ? "asc" : "desc");
            return orderStr;
        }

        private static string QuoteSqlName(string name)
        {
            return string.Join(".", name.Split('.').Select(p => "[" + p.Trim().Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Both totals are passed by ref and added to, not reset, so whatever they hold on entry is
        /// included in the footer row and handed back to the caller.
        /// </summary>
        private void renderPosPrintQtyAndAmtCustom(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            //设置表格样式
            sb.Append("<table border=\"0\" class=\"posprint2\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:20%;\" align=\"center\">行号</td><td style=\"width:40%\" align=\"center\">品名</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");

            int index = 0;
            foreach (var item in details)
            {
                // Missing quantity, price or amount are printed and summed as 0.
                var qty = item.real_qty ?? 0;
                var price = item.valid_price ?? 0;
                var amt = item.sub_amt ?? 0;
                // Values are rounded to 2 places before they are added to the totals, so the
                // footer is the sum of the printed figures. Math.Round on decimal rounds half to
                // even: two lines of 0.125 each print as 0.12 and total 0.24, not 0.25.
                qty = Math.Round(Convert.ToDecimal(qty), 2);
                price = Math.Round(Convert.ToDecimal(price), 2);
                amt = Math.Round(Convert.ToDecimal(amt), 2);

                // Line numbers on the receipt start at 1.
                index++;
                // item_name is trimmed, so every detail line needs a non-null name. Numbers are
                // formatted with the current culture.
                sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:40%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>", index.ToString(), item.item_name.Trim()
                    , qty.ToString(), price.ToString(), amt.ToString());
                qtytotal += qty;
                amttotal += amt;
            }
            sb.AppendFormat("<tr><td>总计：</td><td></td><td align=\"right\">{0}</td><td></td><td align=\"right\">{1}</td></tr>", qtytotal.ToString(), amttotal.ToString());
            sb.Append("</table>");
        }
    }
}
