/*
 * Builds the purchase-receipt side of a partial service. One part sums the outstanding quantity of
 * approved purchase orders for a branch and item. The other renders a receipt as an HTML table
 * into the print DTO. The receipt's detail rows and totals come from renderPosPrintQtyAndAmt80,
 * which adds up quantity and amount through ref parameters. Those totals then drive the summary
 * rows.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Writes into obj.uncollected the sum of real_qty minus order_qty over matching lines. A
        /// line matches if its sheet is an approved PO sheet for this branch and item, its
        /// order_status is not "3", and its valid_date is today or later.
        /// </summary>
        public override void UpdateUncollectedForReferenceInfo(ReferenceInfoDTO obj, string BranchNo, string itemNo, Dictionary<string, object> queryParams)
        {
            var BranchNo2 = BranchNo;
            var itemNo2 = itemNo;
            var now = DateTime.Now;
            // Compares against midnight today, so a sheet whose valid_date is today still counts.
            var date = now.Date;

            var query = from a in Repository.t_pm_sheet_detail
                        join b in Repository.t_pm_sheet_master
                        on a.sheet_no equals b.sheet_no
                        where b.branch_no == BranchNo2 && a.item_no == itemNo2 && b.approve_flag == "1" && b.trans_no == "PO" && b.order_status != "3"
                        && b.valid_date >= date
                        select new { a.real_qty, a.order_qty };
            // The per-line difference is projected in the query and materialized before summing in
            // memory. If no lines match, the list is empty and the sum is zero.
            var list = query.Select(q => new { uncollected = q.real_qty - q.order_qty }).ToList();
            obj.uncollected = list.Sum(p => p.uncollected);
        }

        #region 门店打印小票
        /// <summary>
        /// Writes the finished HTML into printDto.content instead of returning it.
        /// </summary>
        public override void CreatePosPrintContent80(PosPrintDTO printDto, PIMasterDTO master, List<PIDetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();
            var title = printDto.title.Replace("&nbsp;", "").Trim();

            //获取供应商可见性，如不可见则隐藏供应商名称
            EVMETOR.ESHOP5.Application.Common.CommonAppService service = new EVMETOR.ESHOP5.Application.Common.CommonAppService();
            // Visibility is looked up from the first four characters of branch_no, so branch_no
            // must be at least four characters long or Substring throws.
            var branchIsSupVisible = service.branchIsSupVisible(master.branch_no.Substring(0, 4));
            if (!branchIsSupVisible)
            {
                // The masked supplier name changes the master object itself, not only this
                // printout.
                master.sup_name = "****";
            }
            var ogService = new OperGrantService();
            var priceRights = ogService.GetPriceRights(ESHOP5.PublicComponent.GlobalContext.Gvar.OperId);
            // Prices are shown if the current operator holds either the purchase-price or the
            // buy-price right.
            var priceVisible = priceRights.Contains(PriceGrantType.PurchasePrice) || priceRights.Contains(PriceGrantType.BuyPrice);
            // Falls back to the operator's name when no confirmer is recorded.
            var confirm_man = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"1\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // The seal's CSS class and label both follow isApproved, so approved and unapproved
            // sheets look different.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">单  号：</td><td align=\"left\"  colspan=\"2\">" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td><td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ? "approve-seal" : "not-approve-seal") + "\"><span>" + (master.isApproved ? "已审核" : "未审核") + "</span></div></span></td></tr>");
            // The order-number row is printed only when a voucher number exists.
            if (!string.IsNullOrEmpty(master.voucher_no)) {
                sb.Append("<tr><td style=\"width:40px;\" align=\"left\">订 单 号：</td><td align=\"left\"  colspan=\"3\">" + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>");
            }
            // Uses work_date, or oper_date if work_date is null. If both are null, .Value throws.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">收货仓库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">" + ((master.work_date ?? master.oper_date).Value).ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">供 应 商：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.sup_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">" + WebUtility.HtmlEncode(confirm_man) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            //明细
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            decimal qty = 0;
            decimal amt = 0;
            // The totals must start at zero because the helper adds each detail line into them
            // through ref. For example, lines with quantities 2 and 3 leave qty at 5.
            renderPosPrintQtyAndAmt80(printDto, master, details, sb, priceVisible, ref qty, ref amt);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");

            // The amount total and its Chinese upper-case form appear only when prices are
            // visible. Otherwise only the quantity total is printed.
            if (priceVisible)
            {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qty.ToString() + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + amt.ToString() + "</td></tr>");
                sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + EVMETOR.Common.SIString.MoneyToChinese(amt.ToString()) + "</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qty.ToString() + "</td></tr>");
            }

            sb.Append("<tr><td style=\"width:40px;\" >备  注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");

            // The two tall, empty rows leave room for handwritten signatures.
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");

            sb.Append("</table>");

            printDto.content = sb.ToString();
        }
        #endregion

        #region 蓝牙打印采购收货单
        #endregion
    }
}
