using EVMETOR.ESHOP5.Application.Admin;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Dao;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Domain.DCM.Model;
using EVMETOR.ESHOP5.Domain.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.Payments.UmsPay;
using EVMETOR.SDCS.Integration.ExternalDownload;
using JalvinoBaseClient;
using JalvinoBaseClient.Model;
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
        public List<DOVoucherNoDTO> QuerySheetNoListForDY(string tradeType, string curBranchNo, bool isArea, string areaNo, string query, Expression<Func<DOVoucherNoDTO, object>> orderBy, bool asc, int? pageIndex, int? pageSize, out int total)
        {
            IQueryable<DOVoucherNoDTO> result;
            total = 0;
            string curBranchNo_back = curBranchNo;
            var tempQ = imVoucherNoPQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
            var tempQ_2 = imVoucherNoIQueryable(query).Where(t => t.d_branch_no == curBranchNo_back);
            // Union drops rows that appear in both sources.
            result = tempQ.Union(tempQ_2) as IQueryable<DOVoucherNoDTO>;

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
                // With no orderBy given, the newest work_date comes first.
                result = result.OrderByDescending(e => new { work_date = e.work_date });
            }

            return result.ToList();
        }

        /// <summary>
        /// 查询微订单出库单
        /// </summary>
        /// <param name="curBranchNo"></param>
        /// <param name="query"></param>
        /// <param name="sort"></param>
        /// <param name="isASC"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <param name="total"></param>
        /// <returns></returns>
        public List<object> QuerySheetNoListForWOrder(string curBranchNo, string query, string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            List<object> result = new List<object>();

            StringBuilder sb = new StringBuilder();
            // These filters must stay identical to the inner query of the page SQL, or total will
            // not match the rows returned. An order is skipped once some t_im_sheet_master row
            // carries its sheet_no as voucher_no. Branches match by prefix, because '%' is
            // appended to curBranchNo.
            sb.Append(@"SELECT COUNT(1)
FROM t_order_bill_weixin a WITH(NOLOCK)
WHERE a.IsDownload = '0'
AND ISNULL(a.status, 0) IN (0, 3)
AND a.branch_no LIKE @branch_no
AND NOT EXISTS (
  SELECT 1 FROM t_im_sheet_master m WITH(NOLOCK)
  WHERE m.voucher_no = a.sheet_no
)
");
            if (!string.IsNullOrEmpty(query))
            {
                sb.Append("AND (a.sheet_no LIKE @con OR a.orderman LIKE @con OR a.ordertel LIKE @con) ");
            }
            else
                query = string.Empty;

            total = 0;

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // The count runs only when both paging values are given; otherwise total stays 0.
                // A zero count returns the empty list without running the page query.
                total = Repository.Database.SqlQuery<int>(sb.ToString(), new SqlParameter("@branch_no", curBranchNo + "%"), new SqlParameter("@con", "%" + query + "%")).First();
                if (total == 0)
                    return result;
            }

            sb.Clear();
            sb.Append(@"SELECT *
FROM (
  SELECT ROW_NUMBER() OVER(ORDER BY a.sheet_no ASC) AS rn,
  a.sheet_no, a.orderman, a.ordertel, a.oper_date, a.send_address, a.memo, a.branch_no, b.branch_name,
  CASE a.pay_type
    WHEN '0' THEN '线下支付'
    WHEN '1' THEN '储值卡支付'
    WHEN '2' THEN '微信支付'
    ELSE ''
  END AS pay_type,
  CASE a.paystatus
    WHEN '0' THEN '未支付'
    WHEN '1' THEN '已支付'
    ELSE ''
  END AS paystatus
  FROM t_order_bill_weixin a WITH(NOLOCK)
  LEFT JOIN t_bd_branch_info b WITH(NOLOCK) ON a.branch_no = b.branch_no
  WHERE a.IsDownload = '0'
  AND ISNULL(a.status, 0) IN (0, 3)
  AND a.branch_no LIKE @branch_no
  AND NOT EXISTS (
    SELECT 1 FROM t_im_sheet_master m WITH(NOLOCK)
    WHERE m.voucher_no = a.sheet_no
  )
");
            if (!string.IsNullOrEmpty(query)) sb.Append("AND (a.sheet_no LIKE @con OR a.orderman LIKE @con OR a.ordertel LIKE @con) ");

            sb.Append(") t ");

            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Rows are numbered by sheet_no ascending before the page cut, so a page holds a
                // fixed sheet_no range. The ORDER BY below only reorders within that page. For
                // example, pageIndex 2 with pageSize 20 keeps rn 21 to 40.
                sb.AppendFormat("WHERE t.rn > {0} AND t.rn <= {1} ", (pageIndex.Value - 1) * pageSize.Value, pageIndex.Value * pageSize.Value);
            }
            // The sort name is formatted straight into the SQL text, so only these column names
            // are accepted. Any other value, or an empty one, falls back to oper_date descending.
            var sortColumns = new[] { "rn", "sheet_no", "orderman", "ordertel", "oper_date", "send_address", "memo", "branch_no", "branch_name", "pay_type", "paystatus" };
            if (!string.IsNullOrEmpty(sort) && sortColumns.Contains(sort, StringComparer.OrdinalIgnoreCase))
                sb.AppendFormat("ORDER BY t.{0} {1}", sort, isASC ? "ASC" : "DESC");
            else
                sb.Append("ORDER BY oper_date DESC");

            // New parameter objects are built for the second command, because an SqlParameter can
            // belong to only one command's parameter collection. @con is always supplied, and
            // becomes "%%" when query is empty.
            SqlParameter[] sqlparameter = new SqlParameter[] { new SqlParameter("@branch_no", curBranchNo + "%"), new SqlParameter("@con", "%" + query + "%") };

            using (var dt = Repository.Database.SqlQueryForDatatable(sb.ToString(), System.Data.CommandType.Text, sqlparameter))
            {
                if (dt == null || dt.Rows.Count == 0)
                    return result;

                // Only the first row per trimmed sheet_no is kept. A page can therefore return
                // fewer rows than pageSize.
                List<string> sheetnoDist = new List<string>();
                foreach (System.Data.DataRow row in dt.Rows)
                {
                    var sheetno = row["sheet_no"].ToString().Trim();
                    if (!sheetnoDist.Contains(sheetno))
                    {
                        var da = new
                        {
                            sheetno,
                            orderMan = row["orderman"].ToString().Trim(),
                            orderTel = row["ordertel"].ToString().Trim(),
                            oper_date = row["oper_date"],
                            send_address = row["send_address"].ToString().Trim(),
                            memo = "引用微订单",
                            branch_no = row["branch_no"].ToString().Trim(),
                            branch_name = row["branch_name"].ToString().Trim(),
                            pay_type = row["pay_type"].ToString().Trim(),
                            paystatus = row["paystatus"].ToString().Trim()
                        };
                        result.Add(da);
                        sheetnoDist.Add(sheetno);
                    }
                }
                return result;
            }
        }

        public override void renderPosPrintQtyAndAmt80(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details, StringBuilder sb, bool hasPriceGrant, ref decimal qtytotal, ref decimal amttotal)
        {
            sb.Append("<table border=\"0\" style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            // Five columns with price and amount are shown only with a price grant; otherwise
            // three columns show quantity only.
            if (hasPriceGrant)
            {
                sb.Append("<tr><td style=\"width:20%\" align=\"center\">花色</td><td style=\"width:20%\" align=\"center\">尺码</td><td style=\"width:20%\" align=\"center\">数量</td><td  style=\"width:20%\" align=\"center\">单价</td><td style=\"width:30%\" align=\"center\">金额</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:30%\" align=\"center\">花色</td><td style=\"width:30%\" align=\"center\">尺码</td><td style=\"width:40%\" align=\"center\">数量</td></tr>");
            }
            // The setting "DOSheet_POS_Print_80mm_SalePrice" equal to "1" switches to sale_price.
            // The amount is then recomputed as qty × price instead of using sub_amt. For example,
            // qty 3 at 19.90 gives 59.70.
            var useSalePrice = ConfigManager.GetDBConfig<string>("DOSheet_POS_Print_80mm_SalePrice", "0") == "1";
            //按款号分组
            List<List<DODetailDTO>> itemgroups = details.GroupBy(t => t.item_no).Select(e => e.ToList()).ToList();
            foreach (var itemdetails in itemgroups)
            {
                sb.AppendFormat("<tr><td colspan=\"5\" style=\"width:40%\" align=\"left\">款号/名称：{0}</td></tr>", WebUtility.HtmlEncode(itemdetails[0].item_name + " [" + itemdetails[0].item_no + "]"));
                // Within one item, rows sort by color, then sort_no with null treated as 0, then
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
                        amt = qty * price;
                    }
                    // Convert.ToInt32 rounds half to even, so 2.5 prints as 2 and 3.5 as 4.
                    // qtytotal adds these rounded values. amt for the sale-price case was already
                    // computed from the unrounded qty.
                    qty = Convert.ToInt32(qty);
                    price = Math.Round(Convert.ToDecimal(price), 2);
                    amt = Math.Round(Convert.ToDecimal(amt), 2);
                    if (hasPriceGrant)
                        sb.AppendFormat("<tr><td style=\"width:20%\" align=\"left\">{0}</td><td style=\"width:20%\" align=\"left\">{1}</td><td style=\"width:20%\" align=\"right\">{2}</td><td style=\"width:20%\" align=\"right\">{3}</td><td style=\"width:30%\" align=\"right\">{4}</td></tr>",
                        WebUtility.HtmlEncode(p.color_name), WebUtility.HtmlEncode(p.size_name), qty.ToString(), price.ToString(), amt.ToString());
                    else
                        sb.AppendFormat("<tr><td style=\"width:30%\" align=\"left\">{0}</td><td style=\"width:30%\" align=\"left\">{1}</td><td style=\"width:40%\" align=\"right\">{2}</td></tr>",
                        WebUtility.HtmlEncode(p.color_name), WebUtility.HtmlEncode(p.size_name), qty.ToString());

                    qtytotal += qty;
                    amttotal += amt;
                }
            }
            sb.Append("</table>");
        }

        public override void CreatePosPrintContent80(PosPrintDTO printDto, DOMasterDTO master, List<DODetailDTO> details)
        {
            StringBuilder sb = new StringBuilder();

            // "&nbsp;" is stripped from the title. The title is inserted without HTML encoding.
            string title = printDto.title.Replace("&nbsp;", "").Trim();

            IOperGrantService curOperGrantSrv = new OperGrantService();
            GlobalVar glVar = GlobalContext.Gvar;
            List<PriceGrantType> priceRights = curOperGrantSrv.GetPriceRights(glVar.OperId);
            // Price columns and money totals appear only if the operator holds sysPriceAll or
            // sysPriceGetPrice.
            var hasPriceGrant = priceRights.Contains(PriceGrantType.sysPriceAll) || priceRights.Contains(PriceGrantType.sysPriceGetPrice) ? true : false;

            //pos小票主题、内容
            var reviewer = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"1\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:15;height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">单  号：</td><td align=\"left\"  colspan=\"2\">"
                + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td>" +
                "<td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ? "approve-seal" : "not-approve-seal") + "\">" +
                "<span>" + (master.isApproved ? "已审核" : "未审核") + "</span>" +
                "</div></span></td>" + "</tr>");
            // The original sheet row is printed only when voucher_no is set.
            if (!string.IsNullOrEmpty(master.voucher_no))
                sb.Append("<tr><td style=\"width:40px;\" align=\"left\">原 单 号：</td><td align=\"left\"  colspan=\"3\">"
                + WebUtility.HtmlEncode(master.voucher_no.Trim()) + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">调出仓库：</td><td style=\"width:50px;\" align=\"left\">" + WebUtility.HtmlEncode(master.branch_name) + "</td>"
                + "<td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">"
                + (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">收货门店：</td><td style=\"width:50px;\" align=\"left\">"
                + WebUtility.HtmlEncode(master.d_branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">"
                + WebUtility.HtmlEncode(reviewer) + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            decimal qtytotal = 0, amttotal = 0;

            // The row renderer can be overridden and adds into both totals by ref. The footer
            // prints whatever it accumulated.
            renderPosPrintQtyAndAmt80(printDto, master, details, sb, hasPriceGrant, ref qtytotal, ref amttotal);

            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            //底部信息
            if (hasPriceGrant)
            {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qtytotal.ToString() + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + amttotal.ToString() + "</td></tr>");
                // The amount in Chinese capital characters is built from the decimal's string
                // form.
                sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + amttotal.ToString().MoneyToChinese() + "</td></tr>");
            }
            else
            {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + qtytotal.ToString() + "</td></tr>");
            }
            sb.Append("<tr><td style=\"width:40px;\" >备  注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");
            sb.Append("</table>");

            printDto.content = sb.ToString();
        }

        public override string CreateBluetoothPrintContent(DOMasterDTO master, List<DODetailDTO> details)
        {
            // The helper's byte stream is collected here and read back as a UTF-8 string at the
            // end.
            List<byte> data = new List<byte>();
            BluetoothPrintHelper pHelper = new BluetoothPrintHelper();
            data.AddRange(pHelper.GetText("直调出库单\n"));
            //单据头部信息
            StringBuilder sb = new StringBuilder();
            sb.Append(pHelper.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            // Trim throws on a null branch name, so both branch names must be set. The same holds
            // for item_no in the detail loop.
            sb.Append("调出:" + master.branch_name.Trim() + "\n");
            sb.Append("调入:" + master.d_branch_name.Trim() + "\n");
            // An unapproved sheet with no work_date prints an empty time.
            sb.Append("审核时间:" + ((master.work_date == null) ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append(pHelper.DashLine);
            data.AddRange(pHelper.GetText(sb.ToString()));
            //明细
            decimal qtytotal = 0;
            data.AddRange(pHelper.GetTwoColumn("款号/品名", "数量\n"));
            foreach (var p in details)
            {
                data.AddRange(pHelper.GetText(p.item_no.Trim() + "/" + p.item_name + "\n"));
                // A null real_qty converts to 0. The total adds each quantity rounded to 2
                // decimals.
                data.AddRange(pHelper.GetTwoColumn("", Convert.ToDecimal(p.real_qty).ToString("0.00") + "\n"));
                qtytotal += Math.Round(Convert.ToDecimal(p.real_qty), 2);
            }

            data.AddRange(pHelper.GetText(pHelper.DashLine));
            // The decimal prints with its own scale, for example 5.00.
            data.AddRange(pHelper.GetTwoColumn("合计:", qtytotal + "\n"));

            //底部信息
            data.AddRange(pHelper.GetText("备注:" + master.memo + "\n"));
            data.AddRange(pHelper.GetText("取货人签名:\n\n\n\n"));
            data.AddRange(pHelper.GetText("收货人签名:\n\n\n\n"));
            string result = Encoding.UTF8.GetString(data.ToArray());

            return result;
        }


        /// <summary>
        /// 是否单据审批时把仓位改到省区中心
        /// </summary>
        public bool TransApprArea
        {
            // This value and the settings below are read from the settings service on every get;
            // nothing is cached here.
            get { return _doSetSrv.TransApprArea(); }
        }

        /// <summary>
        /// 是否单据审批时把仓位改到总部
        /// </summary>
        public bool TransApprHQ
        {
            get { return _doSetSrv.TransApprHQ(); }
        }

        /// <summary>
        /// 是否允许门店与省区互相调拨出入库
        /// </summary>
        public bool DcmInOut
        {
            get { return _doSetSrv.DcmInOut(); }
        }


        /// <summary>
        /// 门店省区互调是否可用快速出入库
        /// </summary>
        public bool DcmFastIn
        {
            get { return _doSetSrv.DcmFastIn(); }
        }

        /// <summary>
        /// 是否出库按送货单
        /// </summary>
        public bool TransOutBySend
        {
            get { return _doSetSrv.TransOutBySend(); }
        }


        /// <summary>
        /// 是否允许出库成引用单据
        /// </summary>
        public bool TransOutBySheet
        {
            get { return _doSetSrv.TransOutBySheet(); }
        }

        /// <summary>
        /// 出库按单类型
        /// </summary>
        public bool TransOutType
        {
            get { return _doSetSrv.TransOutType(); }
        }

        /// <summary>
        /// 是否允许负价销售
        /// </summary>
        public bool NoPriceWarning
        {
            get
            {
                return _doSetSrv.NoPriceWarning();
            }
        }

        /// <summary>
        /// 显示收付余额
        /// </summary>
        public bool IsShowRecpayMsg
        {
            get
            {
                // True only when the system value "IsShowRecpayMsg" is "1"; it defaults to "0".
                return sysSetSrv.GetSystemValByVarId("IsShowRecpayMsg", "0") == "1";
            }
        }

        /// <summary>
        /// 是否自动计算价格
        /// </summary>
        public bool AutoCalcPrice
        {
            get
            {
                return _doSetSrv.AutoCalcPrice();
            }
        }

        /// <summary>
        /// 出库单是否可以终止
        /// </summary>
        public bool DOCanStopSheet
        {
            get { return _doSetSrv.DOCanStopSheet(); }
        }

        /// <summary>
        /// 忽略商品款号批次不同的提示
        /// </summary>
        public bool IgnoreItemBatch
        {
            get { return _doSetSrv.IgnoreItemBatch(); }
        }
    }
}
