/*
 * Builds the printable HTML for one sheet in CreatePosPrintContent80 and supplies sort keys for
 * its detail rows. The print method reads the master, the detail list and the print settings. It
 * hides the supplier name when the branch setting says so, and it hides amounts unless the current
 * operator has price rights. It hands the detail rows to renderPosPrintQtyAndAmt80, which adds to
 * the two totals through ref, and then stores the finished markup on printDto. The two order-by
 * overrides turn a column key into a sort selector, one for the entity query and one for the DTO
 * list, and use the base class selector for any key they do not list.
 */
using Newtonsoft.Json;
using Quartz;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OleDb;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RTAppService : PurchaseBusinessAppService<RTMasterDTO, RTDetailDTO, RTOrderDTO, RTItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        public override void CreatePosPrintContent80(PosPrintDTO printDto, RTMasterDTO master, List<RTDetailDTO> details)
        {
            StringBuilder content = new StringBuilder();

            // Removes &nbsp; entities and trims the title before it goes into the centered header
            // row.
            string title = printDto.title.Replace("&nbsp;", "").Trim();
            CommonAppService app = new CommonAppService();
            // Only the first four characters of branch_no are checked for supplier visibility, so
            // a branch_no shorter than four characters throws ArgumentOutOfRangeException.
            bool isSupVisible = app.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!isSupVisible)
            {
                // The masked name is written onto the caller's master object, so the caller still
                // sees "****" after this method returns.
                master.sup_name = "****";
            }
            OperGrantService svc = new OperGrantService();
            var glob = GlobalContext.Gvar;
            var priceRights = svc.GetPriceRights(glob.OperId);
            // Prices are shown when the operator holds either the All or the Purchase price right,
            // and this flag controls both the detail renderer and the totals rows.
            bool ispriceVisible = priceRights.Contains(PriceGrantType.All) || priceRights.Contains(PriceGrantType.Purchase) ? true : false;

            // The reviewer shown is confirm_man, or oper_name when confirm_man is null or empty.
            string shr = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;

            content.Append(string.Format(@"<table border=""0"" class=""posprint"" style=""width:{0};font-size:{1};line-hight:15px;"" cellpadding=""1"" cellspacing=""0"">", printDto.tbWidth, printDto.fontSize));
            content.Append(string.Format(@"<tr style=""font-size:15;height:{1};""><td align=""center""  colspan=""4"">{0}</td></tr>", title, printDto.titleHeight));
            content.Append(@"<tr><td  colspan=""4"" style=""white-space: nowrap;overflow:hidden"""">---------------------------------------------------------------------------</td></tr>");
            // The fourth cell holds a seal div whose CSS class and label both depend on
            // isApproved.
            content.Append(string.Format(@"<tr><td style=""width:40px;"" align=""left"">单&nbsp;&nbsp;号：</td><td align=""left""  colspan=""2"">{0}</td><td style='white-space: nowrap;'><span style=""position: relative""><div class=""{1}""><span>{2}</span></div></span></td></tr>", WebUtility.HtmlEncode(master.sheet_no.Trim()), master.isApproved ? "approve-seal" : "not-approve-seal", master.isApproved ? "已审核" : "未审核"));
            // The voucher row appears only when voucher_no has text, which keeps the rows after it
            // unchanged when there is none.
            if (!string.IsNullOrEmpty(master.voucher_no))
            {
                content.Append(string.Format(@"<tr><td style=""width:40px;"" align=""left"">收货单号：</td><td align=""left""  colspan=""3"">{0}</td></tr>", WebUtility.HtmlEncode(master.voucher_no.Trim())));
            }
            // The date uses work_date and falls back to oper_date, so if both are null, .Value
            // throws InvalidOperationException.
            content.Append(string.Format(@"<tr><td style=""width:40px;"" align=""left"">收货仓库：</td><td style=""width:50px;"" align=""left"">{0}</td>" +
                @"<td style=""width:40px;"" align=""left"">审核日期：</td><td style=""width:60px;"" align=""left"">{1}</td></tr>", WebUtility.HtmlEncode(master.branch_name), (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd")));
            content.Append(string.Format(@"<tr><td style=""width:40px;"" align=""left"">供 应 商：</td><td style=""width:50px;"" align=""left"">{0}</td>" +
                @"<td style=""width:40px;"" align=""left"">审核人员：</td><td style=""width:60px;"" align=""left"">{1}</td></tr>", WebUtility.HtmlEncode(master.sup_name), WebUtility.HtmlEncode(shr)));
            content.Append(@"<tr><td  colspan=""4"" style=""white-space: nowrap;overflow:hidden"""">---------------------------------------------------------------------------</td></tr>");
            // All detail rows are placed inside one cell that spans the four header columns, which
            // lets the renderer use its own column layout.
            content.Append(@"<tr><td  colspan=""4"" style=""padding: 1px;"">");
            // Both totals start at zero and are read only after the renderer has added every
            // detail line to them through ref.
            decimal totalQty = 0;
            decimal totalAmt = 0;
            renderPosPrintQtyAndAmt80(printDto, master, details, content, ispriceVisible, ref totalQty, ref totalAmt);
            content.Append("</td></tr>");
            content.Append(@"<tr><td  colspan=""4"" style=""white-space: nowrap;overflow:hidden"""">---------------------------------------------------------------------------</td></tr>");
            // With price rights the footer shows the quantity total, the amount total and the
            // amount in Chinese capitals; without them it shows only the quantity total, so the
            // amount never appears in the output.
            if (ispriceVisible)
            {
                content.Append(string.Format(@"<tr><td style=""width:40px;"" >数量合计:</td><td align=""right"">{0}</td><td style=""width:40px;"" >金额合计:</td><td align=""right"">{1}</td></tr>", totalQty, totalAmt));
                // MoneyToChinese is given the default string form of the decimal, for example
                // "1234.50" when totalAmt is 1234.50m.
                content.Append(string.Format(@"<tr><td style=""width:40px;"" >合计(大写):</td><td style=""width:140px;"" align=""left"" colspan=""3"">{0}</td></tr>", SIString.MoneyToChinese(totalAmt.ToString())));
            }
            else
            {
                content.Append(string.Format(@"<tr><td style=""width:40px;"" >数量合计:</td><td align=""right"">{0}</td></tr>", totalQty));
            }
            content.Append(string.Format(@"<tr><td style=""width:40px;"" >备&nbsp;&nbsp;注:</td><td style=""width:140px;"" align=""left"" colspan=""3"">{0}</td></tr>", WebUtility.HtmlEncode(master.memo)));
            content.Append(@"<tr style=""height:50px""><td  colspan=""4"">取货人签名：</td></tr>");
            content.Append(@"<tr style=""height:50px""><td  colspan=""4"">收货人签名：</td></tr>");
            content.Append("</table>");

            // The result is written to printDto.content instead of being returned, so the caller
            // reads it from the same DTO it passed in.
            printDto.content = content.ToString();
        }

        protected override System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {
            // The base selector is kept as the default, and the switch replaces it only for the
            // keys listed below.
            System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>> orderByExp = base.CreateDetailOrderByExpression(order);

            // Keys must match exactly and are case-sensitive, and a null order matches no case, so
            // it keeps the base selector.
            switch (order)
            {
                case "orgi_price":
                    // Each listed key sorts by the entity column of the same name, wrapped in a
                    // one-property anonymous object.
                    orderByExp = e => new { e.orgi_price };
                    break;
                case "valid_price":
                    orderByExp = e => new { e.valid_price };
                    break;
                case "order_qty":
                    orderByExp = e => new { e.order_qty };
                    break;
                case "large_qty":
                    orderByExp = e => new { e.large_qty };
                    break;
                case "tax":
                    orderByExp = e => new { e.tax };
                    break;
                case "send_qty":
                    orderByExp = e => new { e.send_qty };
                    break;
                case "sale_price":
                    orderByExp = e => new { e.sale_price };
                    break;
                case "come_num":
                    orderByExp = e => new { e.come_num };
                    break;
                case "produce_date":
                    orderByExp = e => new { e.produce_date };
                    break;
                case "valid_date":
                    orderByExp = e => new { e.valid_date };
                    break;
            }

            return orderByExp;
        }

        /// <summary>
        /// Returns a plain delegate rather than an expression, so this ordering runs in memory over
        /// RTDetailDTO objects after they are loaded.
        /// </summary>
        protected override Func<RTDetailDTO, object> CreateDetailDTOOrderBy(string order)
        {
            // Unknown keys fall through to the base class delegate, and that is the only source of
            // ordering for every key not listed here.
            var orderByExp = base.CreateDetailDTOOrderBy(order);
            switch (order)
            {
                case "sale_price":
                    // Value-type properties are boxed to object, so the sort compares them through
                    // their own IComparable implementation.
                    orderByExp = e => e.sale_price;
                    break;
                case "sale_total":
                    orderByExp = e => e.sale_total;
                    break;
                case "send_qty":
                    orderByExp = e => e.send_qty;
                    break;
                case "avg_rate":
                    orderByExp = e => e.avg_rate;
                    break;
                case "stock_type":
                    orderByExp = e => e.stock_type;
                    break;
                case "item_barcode":
                    orderByExp = e => e.item_barcode;
                    break;
                case "produce_date":
                    orderByExp = e => e.produce_date;
                    break;
                case "valid_date":
                    orderByExp = e => e.valid_date;
                    break;
                case "po_large_qty":
                    orderByExp = e => e.po_large_qty;
                    break;
                case "po_real_qty":
                    orderByExp = e => e.po_real_qty;
                    break;
                case "po_price":
                    orderByExp = e => e.po_price;
                    break;
                case "po_send_qty":
                    orderByExp = e => e.po_send_qty;
                    break;
                case "valid_days":
                    orderByExp = e => e.valid_days;
                    break;
                case "place_no":
                    orderByExp = e => e.place_no;
                    break;
                case "place_name":
                    orderByExp = e => e.place_name;
                    break;
                case "package_ratio":
                    orderByExp = e => e.package_ratio;
                    break;
            }
            // Returns whatever the base class produced when no case matched, which may be null if
            // the base class returns null for that key.
            return orderByExp;
        }
    }
}
