/*
 * Lists the direct-distribution transfer-in sheets for the MD screen one page at a time, and
 * renders a single sheet as an HTML table for an 80mm POS receipt. QuerySheetNoListForMD builds a
 * list of filter expressions on t_im_sheet_master and passes it, with a sort expression, to the
 * base repository's paged query. It then hands the rows to a converter that uses the same sort
 * settings. CreatePosPrintContent80 reads the current operator's price rights and writes the
 * header rows. It delegates the detail block to renderPosPrintQtyAndAmt80, which adds to the
 * totals by ref, then writes the totals and stores the HTML in printDto.content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Text;

using EVMETOR.Common;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配调入单的应用服务类
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 查询直配单列表，根据过账方式加载不同的查询结果
        /// </summary>
        /// <param name="sheetType"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="tradeType"></param>
        /// <param name="query"></param>
        /// <param name="sort"></param>
        /// <param name="isASC"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <param name="isArea"></param>
        /// <param name="areaNo"></param>
        /// <returns></returns>
        public List<Object> QuerySheetNoListForMD(string sheetType, string loginBranchNo, string tradeType, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total, bool isArea = false, string areaNo = null)
        {
            // Each condition is added as its own expression, and the whole list goes to
            // Repository.Query as one argument.
            var filterConditions = new List<Expression<Func<t_im_sheet_master, bool>>>();
            // Only sheets of the requested type whose db_no is "-" are kept.
            filterConditions.Add(m => m.trans_no == sheetType && m.db_no == "-");
            // A null or whitespace-only query adds no sheet-number filter. Otherwise the trimmed
            // text is matched as a substring, so " 001 " matches any sheet_no containing "001".
            if (!string.IsNullOrEmpty((query ?? "").Trim()))
            {
                filterConditions.Add(m => m.sheet_no.Contains(query.Trim()));
            }
            // Login branch "0000" takes the area or global path. Any other branch sees only sheets
            // whose receiving branch starts with its own number.
            if (loginBranchNo == "0000")
            {
                if (isArea)
                {
                    var operGrantService = new OperGrantService();
                    // The granted branches for the area are resolved once here, and the lambda
                    // captures the list as a Contains filter on d_branch_no.
                    var branchNoList = operGrantService.GetGrantBranch(string.Empty, loginBranchNo, isArea, areaNo).GrantBranchNoList();
                    filterConditions.Add(m => branchNoList.Contains(m.d_branch_no));
                }
                else
                {
                    // When DcmInOut is true and area mode is off, branch "0000" gets no
                    // receiving-branch filter and sees every receiving branch.
                    if (!DcmInOut)
                    {
                        // Compares the first four characters of d_branch_no, so "000012" matches
                        // login branch "0000".
                        filterConditions.Add(m => m.d_branch_no.Substring(0, 4) == loginBranchNo);
                    }
                }
            }
            else
            {
                filterConditions.Add(m => m.d_branch_no.Substring(0, 4) == loginBranchNo);
            }
            filterConditions.Add(m => m.approve_flag == "1");
            // Only approved sheets with order_status null, "0", "1" or "3" are listed; status "2"
            // and any other value are left out.
            filterConditions.Add(m => m.order_status == null || m.order_status == "0" || m.order_status == "1" || m.order_status == "3");

            var orderByExp = CreateOrderByExpressionByDOVoucher(sort);
            // total is filled through the out parameter by the repository, separately from the
            // returned page.
            var models = base.Repository.Query<t_im_sheet_master, object>(filterConditions, orderByExp, isASC, pageIndex, pageSize, out total);
            // sort and isASC are passed again so the converted list keeps the repository's order.
            var result = Convert2SheetNoDTOForMDByOrder(models, sort, isASC);
            return result;
        }

        #region 打印内容
        /// <summary>
        /// 创建打印内容80
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        public override void CreatePosPrintContent80(PosPrintDTO printDto, DIMasterDTO master, List<DIDetailDTO> details)
        {
            var content = new StringBuilder();
            String title = printDto.title.Replace("&nbsp;", "").Trim();


            OperGrantService operGrantService = new OperGrantService();
            var global = GlobalContext.Gvar;
            var rights = operGrantService.GetPriceRights(global.OperId);
            // Prices are shown if the operator holds either the 总是算金额 or the 打印 grant. This flag
            // controls the amount columns and the amount totals.
            var isShowPrice = (rights.Contains(PriceGrantType.总是算金额) || rights.Contains(PriceGrantType.打印) == true ? 1 : 0) == 1;
            // Falls back to oper_name when confirm_man is null or empty.
            var confirmMan = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;
            #region html table content
            // The table has four columns, and every full-width row below uses colspan 4.
            content.Append("<table border=\"0\" class=\"posprint\"  style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\"" + " cellpadding=\"1\" cellspacing=\"0\">");

            //标题
            content.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            content.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // The seal's CSS class and its text both follow master.isApproved.
            content.Append("<tr><td style=\"width:40px;\" align=\"left\">单  号：</td><td align=\"left\"  colspan=\"2\">" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td><td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ? "approve-seal" : "not-approve-seal") + "\"><span>" + (master.isApproved ? "已审核" : "未审核") + "</span></div></span></td></tr>");
            //原单号
            if (!string.IsNullOrEmpty((master.voucher_no ?? "").Trim()))
            {
                // This row appears only when voucher_no is not blank after trimming.
                content.Append("<tr><td style=\"width:40px;\" align=\"left\">原 单 号：</td><td align=\"left\"  colspan=\"3\">" + (WebUtility.HtmlEncode(master.voucher_no) + "</td></tr>"));
            }

            // Shows work_date, falling back to oper_date, as yyyy-MM-dd. If both are null, .Value
            // throws InvalidOperationException.
            content.Append("<tr><td style=\"width:40px;\" align=\"left\">发货门店：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">" + (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd") + "</td></tr>");
            content.Append("<tr><td style=\"width:40px;\" align=\"left\">调入仓库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.d_branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">" + WebUtility.HtmlEncode(confirmMan) + "</td></tr>");

            //商品明细
            content.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // All detail rows go inside this one spanning cell.
            content.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            decimal totQty = 0, totAmt = 0;
            // Totals start at zero and are increased by reference while the detail rows are
            // written, so this call must come before the total rows.
            renderPosPrintQtyAndAmt80(printDto, master, details, content, isShowPrice, ref totQty, ref totAmt);
            content.Append("</td></tr>");

            content.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");

            // With price rights, the amount total and its Chinese uppercase form from
            // SIString.MoneyToChinese are printed. Without them, only the quantity total is
            // printed.
            if (isShowPrice)
            {
                content.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + totQty + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + totAmt + "</td></tr>");
                content.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + SIString.MoneyToChinese(totAmt.ToString()) + "</td></tr>");
            }
            else
            {
                content.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + totQty + "</td></tr>");
            }
            content.Append("<tr><td style=\"width:40px;\" >备  注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            // The two 50px rows leave space for handwritten signatures.
            content.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            content.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");

            content.Append("</table>");

            #endregion

            // The result is returned through printDto.content, not as a return value.
            printDto.content = content.ToString();
        }
        #endregion

        #region 蓝牙打印支持

        #endregion

        #region 设置

        #endregion
    }
}
