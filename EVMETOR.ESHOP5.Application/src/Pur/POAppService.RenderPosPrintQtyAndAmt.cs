/*
 * Appends an HTML table of purchase-receipt lines to the caller's StringBuilder for small-ticket
 * printing, and adds each line's quantity and amount to the caller's running totals, which are
 * passed by ref. Each detail gets a header row with its item number and name. That is followed
 * either by one quantity and amount row, or by a colour and size row plus a quantity and amount
 * row for each barcode. Amounts print as *** when hasPriceGrant is false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    ///     采购单应用服务类
    /// </summary>
    public partial class POAppService:PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 采购收货 小票打印
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        private void renderPosPrintQtyAndAmt(PosPrintDTO printDto, POMasterDTO master, List<PODetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal totalQty, ref decimal totalAmt)
        {
            //小票打印
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + (printDto.fontSize) + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append(
                "<tr><td style=\"width:35%\">【货号】品名</td><td style=\"width:30%\" align=\"right\">数量</td><td style=\"width:35%\" align=\"right\">金额</td></tr>");
            // Nullable detail fields are read into these as zero when null, so missing values
            // print and total as 0.
            decimal real_qty, sub_amt, send_qty;
            foreach (var detail in details)
            {
                real_qty = detail.real_qty ?? 0;
                sub_amt = detail.sub_amt ?? 0;
                send_qty = detail.send_qty ?? 0;
                // Trimming and HTML-encoding keep padding and markup characters out of the ticket
                // text.
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">【{0}】{1}</td></tr>", WebUtility.HtmlEncode(detail.item_no.Trim()),
                    WebUtility.HtmlEncode(detail.item_name.Trim()));
                if (detail.ItemBarcodes == null || detail.ItemBarcodes.Count==0)
                {
                    sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}",
                        Math.Round(Convert.ToDecimal(real_qty), 2).ToString().Trim());
                    if (send_qty > 0)
                    {
                        sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                        // Gift quantity is shown and counted only on lines without barcodes;
                        // barcode lines never add send_qty to totalQty.
                        totalQty += Math.Round(Convert.ToDecimal(send_qty), 2);
                    }
                    sb.Append("</td>");
                    if (hasPriceGrant)
                    {
                        sb.AppendFormat("<td align=\"right\">{0}</td></tr>",
                            Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                    }
                    else
                    {
                        // Without price permission the amount column is masked, but totalAmt below
                        // still accumulates the real amount.
                        sb.AppendFormat("<td align=\"right\">{0}</td></tr>", "***");
                    }
                }
                else
                {
                    foreach (var barcode in detail.ItemBarcodes)
                    {
                        sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">花色：{0} 尺码：{1}</td></tr>",WebUtility.HtmlEncode(barcode.color_name),WebUtility.HtmlEncode(barcode.size_name));
                        sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>",
                            Math.Round(Convert.ToDecimal(barcode.real_qty.GetValueOrDefault()), 2));
                        if (hasPriceGrant)
                        {
                            // The per-barcode amount is quantity times valid_price, rounded with
                            // default banker's rounding, e.g. 3 × 12.345 = 37.035 → 37.04;
                            // totalAmt uses sub_amt instead, so the row amounts need not sum to
                            // it.
                            sb.AppendFormat("<td align=\"right\">{0}</td></tr>",
                                Math.Round(Convert.ToDecimal(barcode.real_qty.GetValueOrDefault() * detail.valid_price.GetValueOrDefault()), 2));
                        }
                        else
                        {
                            sb.AppendFormat("<td align=\"right\">{0}</td></tr>", "***");
                        }
                    }
                }
                // Totals are added once per detail, whichever branch printed it, each value
                // rounded to 2 places first.
                totalQty += Math.Round(Convert.ToDecimal(real_qty), 2);
                totalAmt += Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }
    }
}
