/*
 * Part of the direct-transfer outbound sheet service: it lists voucher numbers for the dispatch
 * screen and builds the HTML content of an 80mm POS receipt. The listing merges two voucher
 * queries, picks their branch filter from the current branch, the area flag and the DcmInOut
 * setting, then sorts and pages the merged list in memory. The receipt builder writes the header
 * rows, then calls the row renderer, which fills in the quantity and amount totals by reference.
 * The footer is written from those totals, and the finished markup is stored on the print DTO.
 */
using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.PublicComponent;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直调出库单应用服务类
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Returns voucher numbers from the union of the two voucher queries, both driven by the
        /// same query text. total is set only when both pageIndex and pageSize are given and is
        /// otherwise left at 0.
        /// </summary>
        public List<DOVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, Expression<Func<DOVoucherNoDTO, object>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<DOVoucherNoDTO> result;
            total = 0;
            // The parameter is copied into a local so the lambdas below capture that value.
            string curBranchNo_back = curBranchNo;
            var tempQ = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
            var tempQ_2 = imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
            // Default result: both sources restricted to rows whose d_branch_no equals the current
            // branch. It stays in effect when the branch is "0000" and neither isArea nor DcmInOut
            // is true.
            result = tempQ.Union(tempQ_2) as IQueryable<DOVoucherNoDTO>;

            // For "0000", the branch list granted under "0000" (with the area settings) replaces
            // the single-branch filter. The first source is matched on d_branch_no and the second
            // on branch_no.
            if (curBranchNo == "0000")
            {
                if (isArea)
                {
                    IOperGrantService operGt = new OperGrantService();
                    var branchNoList = operGt.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();
                    result = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union
                        (imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no))) as IQueryable<DOVoucherNoDTO>;
                }
                else
                {
                    if (DcmInOut)
                    {
                        IOperGrantService operGt = new OperGrantService();
                        var branchNoList = operGt.GetGrantBranch1(string.Empty, "0000", isArea, areaNo, "0").GrantBranchNoList();

                        result = imVoucherNoPQueryable(query).Where(t => branchNoList.Contains(t.d_branch_no)).Union
                        (imVoucherNoIQueryable(query).Where(t => branchNoList.Contains(t.branch_no))) as IQueryable<DOVoucherNoDTO>;
                    }
                }
            }
            else
            {
                // For any other branch, both sources are filtered on d_branch_no equal to the
                // current branch, the same filter as the default above.
                var tempQ1 = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
                var tempQ1_2 = imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
                result = tempQ1.Union(tempQ1_2) as IQueryable<DOVoucherNoDTO>;
            }

            if (orderBy != null)
            {
                if (asc)
                {
                    result = result.OrderBy(orderBy);
                }
                else
                {
                    result = result.OrderByDescending(orderBy);
                }
            }
            else
            {
                // With no orderBy given, rows are sorted by work_date, newest first, and asc is
                // ignored.
                result = result.OrderByDescending(e => new { work_date = e.work_date });
            }

            // The whole sorted result is loaded before paging, so total counts every matching row.
            var list = result.ToList();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = list.Count;
                // Pages are 1-based. For example, pageIndex 3 and pageSize 20 skip 40 rows and
                // take rows 41 to 60. A page past the end gives an empty list.
                list = list.Skip((pageIndex.Value - 1) * pageSize.Value).Take(pageSize.Value).ToList();
            }

            return list;
        }

        /// <summary>
        /// Writes the detail table into sb and adds each printed quantity and amount to qtytotal
        /// and amttotal. The caller must start both totals at zero. With the price grant the table
        /// has five columns, including unit price and amount. Without it there are three columns
        /// and only quantities are shown.
        /// </summary>
        public override void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            if (hasPriceGrant)
            {
                sb.Append("<tr><td style=\"width:20%\" align=\"center\">花色</td><td style=\"width:20%\" align=\"center\">尺码</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:30%\" align=\"center\">花色</td><td style=\"width:30%\" align=\"center\">尺码</td><td style=\"width:40%\" align=\"center\">数量</td></tr>");
            }
            // When this database setting is "1", sale_price is printed instead of price, and the
            // amount is recomputed as quantity times sale price rather than taken from sub_amt.
            var useSalePrice = ConfigManager.GetDBConfig<string>("DOSheet_POS_Print_80mm_SalePrice", "0") == "1";
            //按款号分组
            List<List<DODetailDTO>> itemgroups = details.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            // Each item_no group gets a heading row built from its first detail's item_name and
            // item_no. Groups appear in the order their item_no first occurs in details.
            foreach (var itemdetails in itemgroups)
            {
                sb.AppendFormat("<tr><td colspan=\"5\" style=\"width:40%\" align=\"left\">款号/名称：{0}</td></tr>", WebUtility.HtmlEncode(itemdetails[0].item_name + " [" + itemdetails[0].item_no + "]"));
                // Within an item, rows are sorted by colour, then sort_no (null counts as 0), then
                // size.
                var itemdetails1 = itemdetails.OrderBy(p => p.color_id).ThenBy(p => p.sort_no ?? 0).ThenBy(p => p.size_id).ToList();
                foreach (var p in itemdetails1)
                {
                    var qty = p.real_qty ?? 0;
                    var price = p.price ?? 0;
                    var amt = p.sub_amt ?? 0;
                    if (useSalePrice)
                    {
                        price = p.sale_price ?? 0;
                        // The amount uses the unrounded quantity. For example, qty 3 at sale price
                        // 19.995 gives 59.985, which Math.Round to 2 places (midpoint to even)
                        // prints as 59.98.
                        amt = qty * price;
                    }
                    // Convert.ToInt32 rounds a fractional quantity to the nearest whole number,
                    // with halves going to even, so 2.5 prints as 2. The same whole number is
                    // added to qtytotal.
                    qty = Convert.ToInt32(qty);
                    price = Math.Round(Convert.ToDecimal(price), 2);
                    amt = Math.Round(Convert.ToDecimal(amt), 2);
                    if (hasPriceGrant)
                        sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:20%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                        WebUtility.HtmlEncode(p.color_name), WebUtility.HtmlEncode(p.size_name), qty.ToString(), price.ToString(), amt.ToString());
                    else
                        sb.AppendFormat("<tr><td style=\"width:30%\" align=\"left\">{0}</td><td style=\"width:30%\" align=\"left\">{1}</td><td style=\"width:40%\" align=\"right\">{2}</td></tr>",
                        WebUtility.HtmlEncode(p.color_name), WebUtility.HtmlEncode(p.size_name), qty.ToString());

                    // The totals add the rounded values as printed, so the footer agrees with the
                    // printed rows.
                    qtytotal += qty;
                    amttotal += amt;
                }
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// Builds the full receipt markup and stores it in printDto.content. It returns nothing.
        /// </summary>
        public override void CreatePosPrintContent80(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();

            // "&nbsp;" is stripped from the title. The title is inserted without HTML encoding.
            string title = printDto.title.Replace("&nbsp;", "").Trim();

            IOperGrantService curOperGrantSrv = new OperGrantService();
            GlobalVar glVar = GlobalContext.Gvar;
            List<PriceGrantType> priceRights = curOperGrantSrv.GetPriceRights(glVar.OperId);
            // Prices and amounts are shown only if the current operator holds sysPriceAll or
            // sysPriceGetPrice.
            var hasPriceGrant = priceRights.Contains(PriceGrantType.sysPriceAll) || priceRights.Contains(PriceGrantType.sysPriceGetPrice) ? true : false;

            //pos小票主题、内容
            var reviewer = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;
            // Outer four-column table. The header cells take their width, font size and title
            // height directly from printDto.
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"1\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // The sheet number row also carries an approved or not-approved seal, chosen by
            // master.isApproved.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">单  号：</td><td align=\"left\"  colspan=\"2\">"
                + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td>" +
                "<td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ? "approve-seal" : "not-approve-seal") + "\">" +
                "<span>" + (master.isApproved ? "已审核" : "未审核") + "</span>" +
                "</div></span></td>" + "</tr>");
            // The original voucher row appears only when voucher_no has a value.
            if (!string.IsNullOrEmpty(master.voucher_no))
                sb.Append("<tr><td style=\"width:40px;\" align=\"left\">原 单 号：</td><td align=\"left\"  colspan=\"3\">"
                + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>");
            // The date shown is work_date, or oper_date when work_date is null. If both are null,
            // reading .Value throws.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">调出仓库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td>"
                + "<td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">"
                + (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd") + "</td></tr>");
            // The reviewer is confirm_man, or oper_name when confirm_man is null or empty.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">收货门店：</td><td style=\"width:50px;\" align=\"left\">"
                + WebUtility.HtmlEncode(master.d_branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">"
                + WebUtility.HtmlEncode(reviewer) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // The detail table is nested inside one cell that spans all four columns.
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            // The totals must be zeroed here, because the renderer only adds to them.
            decimal qtytotal = 0, amttotal = 0;

            // This must run before the footer rows, because they read qtytotal and amttotal.
            renderPosPrintQtyAndAmt80(printDto, master, details, sb, hasPriceGrant, ref qtytotal, ref amttotal);

            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            //底部信息
            if (hasPriceGrant)
            {
                // Amount totals, and their MoneyToChinese form on the next line, are printed only
                // with the price grant. Without it, only the quantity total row is written.
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qtytotal.ToString() + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + amttotal.ToString() + "</td></tr>");
                sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + amttotal.ToString().MoneyToChinese() + "</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qtytotal.ToString() + "</td></tr>");
            }
            // The memo row and the two signature rows are always written, even when memo is empty.
            sb.Append("<tr><td style=\"width:40px;\" >备  注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");
            sb.Append("</table>");

            // The printed result reaches the caller only through this field on printDto.
            printDto.content = sb.ToString();
        }




    }
}
