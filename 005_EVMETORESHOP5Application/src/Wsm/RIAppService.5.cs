using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Wsm{
    /// <summary>    
    /// 实体的应用层接口实现
    /// </summary>
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// 创建OrderBy表达式
        /// </summary>
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // Names not listed here keep the base class's expression.
            Expression<Func<t_wm_sheet_detail, object>> orderByExpression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each value is wrapped in an anonymous type instead of being cast to object,
                    // so Entity Framework gets a member to order by rather than a boxing
                    // conversion it would have to translate.
                    orderByExpression = u => new { AA = u.orgi_price };
                    break;
                case "valid_price":
                    orderByExpression = u => new { AA = u.valid_price };
                    break;
                case "order_qty":
                    orderByExpression = u => new { AA = u.order_qty };
                    break;
                case "large_qty":
                    orderByExpression = u => new { AA = u.large_qty };
                    break;
                case "tax":
                    orderByExpression = u => new { AA = u.tax };
                    break;
                case "cost_price":
                    orderByExpression = u => new { AA = u.cost_price };
                    break;
                case "send_qty":
                    orderByExpression = u => new { AA = u.send_qty };
                    break;
                case "sale_price":
                    orderByExpression = u => new { AA = u.sale_price };
                    break;
                case "num1":
                    orderByExpression = u => new { AA = u.num1 };
                    break;
                case "come_num":
                    orderByExpression = u => new { AA = u.come_num };
                    break;
                case "produce_date":
                    orderByExpression = u => new { AA = u.produce_date };
                    break;
                case "valid_date":
                    orderByExpression = u => new { AA = u.valid_date };
                    break;

            }
            return orderByExpression;
        }

        protected override Func<RIDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // This overload orders DTOs already in memory, so plain boxed values are enough. Names
            // not listed keep the base class's delegate.
            Func<RIDetailDTO, object> orderByExpression = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    orderByExpression = era => era.sale_price;
                    break;
                case "valid_price":
                    orderByExpression = era => era.valid_price;
                    break;
                case "sale_amt":
                    orderByExpression = era => era.sale_amt;
                    break;
                case "send_qty":
                    orderByExpression = era => era.send_qty;
                    break;
                case "send_amt":
                    orderByExpression = era => era.send_amt;
                    break;
                case "stock_type":
                    orderByExpression = era => era.stock_type;
                    break;
                case "item_barcode":
                    orderByExpression = era => era.item_barcode;
                    break;
                case "num1":
                    orderByExpression = era => era.num1;
                    break;
                case "total_qty":
                    orderByExpression = era => era.total_qty;
                    break;
                case "orgi_price":
                    orderByExpression = era => era.orgi_price;
                    break;
                case "orgi_amt":
                    orderByExpression = era => era.orgi_amt;
                    break;
                case "item_clsno":
                    orderByExpression = era => era.item_clsno;
                    break;
                case "item_clsname":
                    orderByExpression = era => era.item_clsname;
                    break;
                case "item_brand":
                    orderByExpression = era => era.item_brand;
                    break;
                case "item_brandname":
                    orderByExpression = era => era.item_brandname;
                    break;
                case "main_supcust":
                    orderByExpression = era => era.main_supcust;
                    break;
                case "product_area":
                    orderByExpression = era => era.product_area;
                    break;
                case "produce_date":
                    orderByExpression = era => era.produce_date;
                    break;
                case "valid_date":
                    orderByExpression = era => era.valid_date;
                    break;
                case "base_price":
                    orderByExpression = era => era.base_price;
                    break;
                case "valid_days":
                    orderByExpression = era => era.valid_days;
                    break;
                case "place_no":
                    orderByExpression = era => era.place_no;
                    break;
                case "place_name":
                    orderByExpression = era => era.place_name;
                    break;
                case "package_ratio":
                    orderByExpression = era => era.package_ratio;
                    break;
            }
            return orderByExpression;

        }
        /// <summary>
        /// Builds the ORDER BY clause for SQL text. The query it is appended to must define the
        /// aliases detail, barcode, cls and brand. For example, "item_no" with asc false gives
        /// "order by detail.item_no desc".
        /// </summary>
        protected override string CreateDetailDTOOrderBy(string order, bool asc)
        {
            string sortOrder = string.Empty;
            string realOrder = string.Empty;
            // A null or empty order sorts by row id.
            order = string.IsNullOrEmpty(order) ? "row_id" : order;
            if (!string.IsNullOrEmpty(order))
            {
                switch (order)
                {
                    case "row_id":
                    // size_group also sorts by row id.
                    case "size_group":
                        realOrder = "detail.row_id";
                        break;
                    case "flow_id":
                        realOrder = "detail.flow_id";
                        break;
                    case "sheet_no":
                        realOrder = "detail.sheet_no";
                        break;
                    case "item_no":
                        realOrder = "detail.item_no";
                        break;
                    case "item_barcode":
                        realOrder = "barcode.item_barcode";
                        break;
                    case "item_clsname":
                        realOrder = "cls.item_clsname";
                        break;
                    case "item_brandname":
                        realOrder = "brand.item_brandname";
                        break;
                    case "color_id":
                        realOrder = "barcode.color_id";
                        break;
                    case "size_id":
                        realOrder = "barcode.size_id";
                        break;
                    default:
                        // The name is put into SQL text unquoted, so only a name of letters,
                        // digits, underscores and dots passes; anything else, such as a space,
                        // comma or quote, sorts by detail.row_id instead.
                        realOrder = Regex.IsMatch(order, @"^[A-Za-z_][A-Za-z0-9_\.]*$") ? order : "detail.row_id";
                        break;
                }
            }
            sortOrder = string.Format("order by {0} {1}", realOrder, asc ? "asc" : "desc");
            return sortOrder;
        }

        private void renderPosPrintQtyAndAmtCustom(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details, StringBuilder sb, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" class=\"posprint2\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:20%;\" align=\"center\">行号</td><td style=\"width:40%\" align=\"center\">品名</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            var lineNo = 0;
            foreach (var b in details)
            {
                decimal real_qty = b.real_qty ?? 0;
                decimal lineRealPrice = b.valid_price ?? 0;
                // The amount comes from sub_amt, not qty × price, so the printed amount need not
                // equal the product of the printed quantity and price. Null quantity, price or
                // amount counts as 0.
                decimal lineRealAmount = b.sub_amt ?? 0;

                // Each line is rounded to 2 places with Math.Round's default to-even rule before
                // it reaches the totals. The totals are therefore sums of rounded values: two
                // amounts of 2.125 print as 2.12 each and total 4.24, not 4.25.
                real_qty = Math.Round(Convert.ToDecimal(real_qty), 2);
                lineRealPrice = Math.Round(Convert.ToDecimal(lineRealPrice), 2);
                lineRealAmount = Math.Round(Convert.ToDecimal(lineRealAmount), 2);
                lineNo = lineNo + 1;
                sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:40%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>", lineNo.ToString(), WebUtility.HtmlEncode(b.item_name.Trim()), real_qty.ToString(), lineRealPrice.ToString(), lineRealAmount.ToString());

                // The totals are ref parameters and are added onto the caller's values, not reset,
                // so the caller must start them at 0.
                qtytotal += real_qty;
                amttotal += lineRealAmount;
            }
            sb.AppendFormat("<tr><td>总计：</td><td></td><td align=\"right\">{0}</td><td></td><td align=\"right\">{1}</td></tr>", qtytotal.ToString(), amttotal.ToString());
            sb.Append("</table>");

        }

        public void CreatePosPrintContentCustom(PosPrintDTO printDto, RIMasterDTO master, List<RIDetailDTO> details)
        {
            // Falls back to customer "0000", then to a blank record. This way tel, address and
            // acct_no are empty strings rather than null when printed below.
            var cust = new SYSCustomerBll().SelectCustomer(printDto.branchNo);
            if (cust == null)
            {
                cust = (new SYSCustomerBll()).SelectCustomer("0000");
                if (cust == null)
                {
                    cust = new t_sys_customer()
                    {
                        tel = "",
                        address = "",
                        acct_no = "",
                    };
                }
            }
            StringBuilder sb = new StringBuilder();
            // Overwrites any width the caller set; the receipt is always 280px wide.
            printDto.tbWidth = "280px";
            // name is not set on the blank record, hence the ?? "". &nbsp; is stripped from the
            // title before it is appended.
            var title = WebUtility.HtmlEncode((cust.name ?? "").Trim()) + printDto.title.Replace("&nbsp;", "").Trim();
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td align=\"left\"  colspan=\"4\">" + WebUtility.HtmlEncode(master.sheet_no) + "</td></tr>");
            // master.oper_date must have a value; .Value throws InvalidOperationException
            // otherwise.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">仓 库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">制单日期：</td><td style=\"width:60px;\" align=\"left\">" + master.oper_date.Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">客 户：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.cust_name) + "</td><td style=\"width:40px;\" align=\"left\">制单人员：</td><td style=\"width:60px;\" align=\"left\">" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            // The line-item table is nested inside this single cell spanning all four columns.
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");

            decimal qtytotal = 0, amttotal = 0;
            renderPosPrintQtyAndAmtCustom(printDto, master, details, sb, ref qtytotal, ref amttotal);
            sb.Append("</td></tr>");
            // amttotal is the sum of the rounded line amounts, passed as its string form.
            sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + SIString.MoneyToChinese(amttotal.ToString()) + "</td></tr>");
            sb.Append("<tr><td  >联系电话:</td><td align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(cust.tel) + "</td></tr>");
            sb.Append("<tr><td  >地    址:</td><td align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(cust.address) + "</td></tr>");
            sb.Append("<tr><td align=\"left\" valign=\"top\">温馨提示:</td><td align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(cust.acct_no) + "</td></tr>");
            sb.Append("</table>");
            // The HTML is returned only through printDto.content; printDto.tbWidth is also
            // changed.
            printDto.content = sb.ToString();
        }

    }
}
