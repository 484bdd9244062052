/*
 * Builds the HTML receipt for a purchase sheet and picks the sort keys for its detail rows. The
 * print method writes a fixed table in order: title, sheet header rows, the detail block, totals,
 * memo and two signature rows. It stores the markup on printDto.content. Supplier masking and
 * price rights are settled before any HTML is written, so every later row sees the same choices.
 * The two sort overrides start from the base class's key for the column name and replace it only
 * for the names they list. One builds expressions over the entity, the other delegates over the
 * DTO.
 */
using System;
using System.Collections.Generic;
using System.Text;


using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Admin;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class ROAppService : PurchaseBusinessAppService<ROMasterDTO
                                                            , RODetailDTO, ROOrderDTO, ROItemDTO, BaseBarcodeQtyDTO
                                                            , t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 创建小票打印内容
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent80(PosPrintDTO printDto, ROMasterDTO master, List<RODetailDTO> details)
        {
            // The whole table is built in one buffer and assigned only at the end, so a failure
            // partway leaves printDto.content unchanged.
            StringBuilder htmlString = new StringBuilder();
            // The title may carry "&nbsp;" padding, which is stripped before it goes into the
            // title cell.
            string sheetTitle = printDto.title.Replace("&nbsp;", "").Trim();

            CommonAppService commonServ = new CommonAppService();

            //供应商是否脱敏
            bool isSupVisible = commonServ.branchIsSupVisible(master.branch_no.Substring(0, 4));
            // This overwrites sup_name on the caller's master object, so the masked value is what
            // the supplier row encodes and what the caller sees afterwards.
            if (!isSupVisible)
                master.sup_name = "****";

            //权限控制
            OperGrantService operService = new OperGrantService();
            PublicComponent.GlobalVar curOper = PublicComponent.GlobalContext.Gvar;
            // The rights are looked up for the operator in the current global context, not for the
            // sheet's operator.
            List<PriceGrantType> rights = operService.GetPriceRights(curOper.OperId);
            // Either the price right or the cost right is enough. The same flag hides amounts in
            // the detail block and in the totals section.
            bool canSeePrice = rights.Contains(PriceGrantType.PriceRight) || rights.Contains(PriceGrantType.CostRight) ? true : false;

            // An empty or null confirm_man falls back to oper_name for the approver cell.
            string confirmMan = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;

            htmlString.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"1\" cellspacing=\"0\">");
            htmlString.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + sheetTitle + "</td></tr>");
            htmlString.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // isApproved picks both the seal's CSS class and its label text, so the two always
            // agree. sheet_no is trimmed before encoding and must not be null.
            htmlString.Append("<tr><td style=\"width:40px;\" align=\"left\">单  号：</td><td align=\"left\"  colspan=\"2\">" + System.Net.WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td><td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ? "approve-seal" : "not-approve-seal") + "\"><span>" + (master.isApproved ? "已审核" : "未审核") + "</span></div></span></td></tr>");
            // The voucher row is added only when voucher_no has text, so the header has either
            // three or four data rows.
            if (!string.IsNullOrEmpty(master.voucher_no))
            {
                htmlString.Append("<tr><td style=\"width:40px;\" align=\"left\">收货单号：</td><td align=\"left\"  colspan=\"3\">" + (string.IsNullOrEmpty(master.voucher_no) ? "" : System.Net.WebUtility.HtmlEncode(master.voucher_no.Trim())) + "</td></tr>");
            }
            // The date shown is work_date, or oper_date when work_date is null. If both are null,
            // .Value throws.
            htmlString.Append("<tr><td style=\"width:40px;\" align=\"left\">收货仓库：</td><td style=\"width:50px;\" align=\"left\">" + System.Net.WebUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">" + (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd") + "</td></tr>");
            htmlString.Append("<tr><td style=\"width:40px;\" align=\"left\">供 应 商：</td><td style=\"width:50px;\" align=\"left\">" + System.Net.WebUtility.HtmlEncode(master.sup_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">" + System.Net.WebUtility.HtmlEncode(confirmMan) + "</td></tr>");

            htmlString.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");

            // The details are rendered inside one cell spanning all four columns, so the helper's
            // markup sits nested within this table's layout.
            htmlString.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            //产品明细
            decimal totalQty = 0, totalAmt = 0;
            // The helper appends the detail markup and adds into both totals by ref. With an empty
            // detail list the totals stay at zero and print as 0.
            renderPosPrintQtyAndAmt80(printDto, master, details, htmlString, canSeePrice, ref totalQty, ref totalAmt);
            htmlString.Append("</td></tr>");

            htmlString.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");


            // With price rights, the totals rows show quantity, amount and the amount in Chinese
            // capital form. For example, a total of 12.50 is passed to MoneyToChinese as the
            // string "12.50".
            if (canSeePrice)//显示金额统计
            {
                htmlString.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + totalQty.ToString() + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + totalAmt.ToString() + "</td></tr>");
                htmlString.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + EVMETOR.Common.SIString.MoneyToChinese(totalAmt.ToString()) + "</td></tr>");
            }
            else
            {
                // Without price rights, only the quantity total row is written, so no amount
                // reaches the printout.
                htmlString.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + totalQty.ToString() + "</td></tr>");
            }

            // memo is encoded like the other free-text fields before insertion.
            htmlString.Append("<tr><td style=\"width:40px;\" >备  注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + System.Net.WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            htmlString.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            htmlString.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");
            htmlString.Append("</table>");

            // The result goes back through printDto; the method itself returns nothing.
            printDto.content = htmlString.ToString();
        }



        /// <summary>
        /// 子表排序
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base result is kept for any name not in the switch. For example, "tax" becomes a
            // tax selector, while "abc" keeps whatever the base returned. A null order goes to the
            // base only, since no case matches.
            var orderExpression = base.CreateDetailOrderByExpression(order);
            switch (order)
            {
                case "orgi_price":
                    // Each listed column is wrapped in a one-property anonymous object, so the
                    // selector's result is a reference type that fits the object return type.
                    orderExpression = e => new { orgi_price = e.orgi_price };
                    break;
                case "valid_price":
                    orderExpression = e => new { valid_price = e.valid_price };
                    break;
                case "order_qty":
                    orderExpression = e => new { order_qty = e.order_qty };
                    break;
                case "large_qty":
                    orderExpression = e => new { large_qty = e.large_qty };
                    break;
                case "tax":
                    orderExpression = e => new { tax = e.tax };
                    break;
                case "send_qty":
                    orderExpression = e => new { send_qty = e.send_qty };
                    break;
                case "sale_price":
                    orderExpression = e => new { sale_price = e.sale_price };
                    break;
                case "come_num":
                    orderExpression = e => new { come_num = e.come_num };
                    break;
                case "produce_date":
                    orderExpression = e => new { produce_date = e.produce_date };
                    break;
                case "valid_date":
                    orderExpression = e => new { valid_date = e.valid_date };
                    break;
            }

            // The method returns either the base expression or one of the replacements above,
            // never a combination of them.
            return orderExpression;
        }

        /// <summary>
        /// 子表排序
        /// </summary>
        /// <param name="order"></param>
        /// <returns></returns>
        protected override Func<RODetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // These are compiled delegates over DTOs, so they sort rows already in memory.
            // Value-typed fields are boxed to object when selected.
            var orderExpression = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                // This list differs from the entity list. sale_total, avg_rate, item_barcode, the
                // po_ fields, place fields and package_ratio can be sorted here. orgi_price,
                // valid_price, order_qty, large_qty, tax and come_num are left to the base here.
                case "sale_price":
                    orderExpression = e => e.sale_price;
                    break;
                case "sale_total":
                    orderExpression = e => e.sale_total;
                    break;
                case "send_qty":
                    orderExpression = e => e.send_qty;
                    break;
                case "avg_rate":
                    orderExpression = e => e.avg_rate;
                    break;
                case "stock_type":
                    orderExpression = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderExpression = e => e.item_barcode;
                    break;
                case "produce_date":
                    orderExpression = e => e.produce_date;
                    break;
                case "valid_date":
                    orderExpression = e => e.valid_date;
                    break;
                case "po_large_qty":
                    orderExpression = e => e.po_large_qty;
                    break;
                case "po_real_qty":
                    orderExpression = e => e.po_real_qty;
                    break;
                case "po_price":
                    orderExpression = e => e.po_price;
                    break;
                case "po_send_qty":
                    orderExpression = e => e.po_send_qty;
                    break;
                case "valid_days":
                    orderExpression = e => e.valid_days;
                    break;
                case "place_no":
                    orderExpression = e => e.place_no;
                    break;
                case "place_name":
                    orderExpression = e => e.place_name;
                    break;
                case "package_ratio":
                    orderExpression = e => e.package_ratio;
                    break;
            }

            // As with the entity version, an unmatched name keeps the base delegate unchanged.
            return orderExpression;
        }
    }
}
