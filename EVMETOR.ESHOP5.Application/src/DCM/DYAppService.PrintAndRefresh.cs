/*
 * Builds two printable renderings of a sheet from its master and detail DTOs and recomputes
 * derived amounts on detail and item DTOs. The HTML receipt is written into printDto.content. The
 * Bluetooth text is returned as a string, and neither print method changes the master or the
 * details. Convert2ItemDTO copies an item record into a DYItemDTO and fills names looked up
 * through Repository. The three Refresh methods share one set of formulas, and those formulas must
 * run in a fixed order.
 */
#region using

using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Web;
using System.Web.UI;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using Evmetor.Payments;
using Quartz;

using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.PublicComponent;
using EVMETOR.ESHOP5.Entity;

#endregion

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class DYAppService : BaseFSBusinessAppService<DYMasterDTO, DYDetailDTO, DYOrderDTO, DYItemDTO,
        BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail> {

        /// <summary>
        /// Assembles a four-column HTML table in one StringBuilder, in printed order: header,
        /// master fields, the detail block, totals, memo and signature rows.
        /// </summary>
        public override void CreatePosPrintContent80(PosPrintDTO printDto, DYMasterDTO master,List<DYDetailDTO> details)
        {
            var sb = new StringBuilder();
            // Strips &nbsp; entities and surrounding spaces from the title before it is placed in
            // the header cell.
            var title = printDto.title.Replace("&nbsp;", "").Trim();
            #region  获取价格权限

            // The operator's price rights decide two things: whether amount totals are printed,
            // and the hasPriceRights flag passed to the detail renderer.
            OperGrantService op = new OperGrantService();
            GlobalVar var = GlobalContext.Gvar;
            List<PriceGrantType> prices = op.GetPriceRights(var.OperId);
            // Either PriceAmtRight or PriceAmtAndQtyRight is enough to set the flag.
            bool hasPriceRights = (prices.Contains(PriceGrantType.PriceAmtRight) || prices.Contains(PriceGrantType.PriceAmtAndQtyRight)) ? true : false;

            #endregion
            // A null or empty confirm_man falls back to oper_name for the reviewer cell.
            var confirmMan = string.IsNullOrEmpty(master.confirm_man) ? master.oper_name : master.confirm_man;
            //真正的小票内容
            sb.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";line-hight:15px;\" cellpadding=\"1\" cellspacing=\"0\">");
            sb.Append("<tr style=\"font-size:" + 15 + ";height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"4\">" + title + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // The seal cell's CSS class and its label both follow master.isApproved. sheet_no is
            // trimmed, so it must be non-null here.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">单&nbsp;&nbsp;号：</td><td align=\"left\"  colspan=\"2\">" + HttpUtility.HtmlEncode(master.sheet_no.Trim()) + "</td><td style='white-space: nowrap;'><span style=\"position: relative\"><div class=\"" + (master.isApproved ?"approve-seal":"not-approve-seal") + "\"><span>" + (master.isApproved ? "已审核" : "未审核") + "</span></div></span></td></tr>");
            // The date shown is work_date, or oper_date when work_date is null. If both are null,
            // .Value throws InvalidOperationException.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">要货分店：</td><td style=\"width:50px;\" align=\"left\">" + HttpUtility.HtmlEncode(master.branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核日期：</td><td style=\"width:60px;\" align=\"left\">" + (master.work_date ?? master.oper_date).Value.ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">发货分店：</td><td style=\"width:50px;\" align=\"left\">" + HttpUtility.HtmlEncode(master.d_branch_name) + "</td><td style=\"width:40px;\" align=\"left\">审核人员：</td><td style=\"width:60px;\" align=\"left\">" + HttpUtility.HtmlEncode(confirmMan) + "</td></tr>");
            // When valid_date is null, the current date is printed in its place.
            sb.Append("<tr><td style=\"width:40px;\" align=\"left\">有效期限：</td><td align=\"left\"  colspan=\"3\">" + (master.valid_date ?? DateTime.Now).ToString("yyyy-MM-dd") + "</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // This opens a single full-width cell; the renderer's output goes inside it and the
            // cell is closed right after the call.
            sb.Append("<tr><td  colspan=\"4\" style=\"padding: 1px;\">");
            // The totals start at zero and are passed by ref, so the renderer can set the values
            // printed in the totals rows below.
            decimal tempQty = 0;
            decimal tempAmt = 0;
            renderPosPrintQtyAndAmt80(printDto, master, details, sb, hasPriceRights, ref tempQty, ref tempAmt);
            sb.Append("</td></tr>");
            sb.Append("<tr><td  colspan=\"4\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------------------------------------</td></tr>");
            // With price rights, the quantity total, the amount total and the amount in
            // SIString.MoneyToChinese form are shown. Without them, only the quantity total is
            // shown.
            if (hasPriceRights) {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + tempQty + "</td><td style=\"width:40px;\" >金额合计:</td><td align=\"right\">" + tempAmt + "</td></tr>");
                sb.Append("<tr><td style=\"width:40px;\" >合计(大写):</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + SIString.MoneyToChinese(tempAmt.ToString()) + "</td></tr>");
            } else {
                sb.Append("<tr><td style=\"width:40px;\" >数量合计:</td><td align=\"right\">" + tempQty + "</td></tr>");
            }
            sb.Append("<tr><td style=\"width:40px;\" >备&nbsp;&nbsp;注:</td><td style=\"width:140px;\" align=\"left\" colspan=\"3\">" + HttpUtility.HtmlEncode(master.memo) + "</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">取货人签名：</td></tr>");
            sb.Append("<tr style=\"height:50px\"><td  colspan=\"4\">收货人签名：</td></tr>");
            sb.Append("</table>");
            // The result is stored on the DTO rather than returned, which is how the override
            // hands it back.
            printDto.content = sb.ToString();


        }

        /// <summary>
        /// Collects printer bytes in a list from BluetoothPrintHelper calls, then decodes the whole
        /// list as UTF-8 into the returned string.
        /// </summary>
        public override string CreateBluetoothPrintContent(DYMasterDTO master, List<DYDetailDTO> details)
        {
            var contents = new List<byte>();
            var bp = new BluetoothPrintHelper();
            contents.AddRange(bp.GetText("要货单\n"));
            var sb = new StringBuilder();
            sb.Append(bp.DashLine);
            sb.Append("No:" + master.sheet_no + "\n");
            // Both branch names are trimmed, so they must be non-null.
            sb.Append("要货分店:" + master.branch_name.Trim() + "\n");
            sb.Append("发货分店:" + master.d_branch_name.Trim() + "\n");
            // A null work_date prints an empty value after the label.
            sb.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            sb.Append("审核人:" + master.confirm_manName + "\n");
            sb.Append("制单人:" + master.oper_name + "\n");
            sb.Append(bp.DashLine);
            contents.AddRange(bp.GetText(sb.ToString()));
            decimal sheetTotal = 0;
            contents.AddRange(bp.GetTwoColumn("款号/品名", "数量\n"));
            // Each detail prints a code/name line followed by a quantity column.
            foreach (var d in details)
            {
                contents.AddRange(bp.GetText(d.item_no + "/" + d.item_name + "\n"));
                    // Each quantity is printed with two decimals.
                    contents.AddRange(bp.GetTwoColumn("", Convert.ToDecimal(d.real_qty).ToString("0.00") + "\n"));
                    // The running total adds rounded values so it agrees with the printed rows.
                    // For example, 1.004 and 2.004 print as 1.00 and 2.00, and the total is 3.00
                    // rather than 3.008.
                    sheetTotal += Math.Round(Convert.ToDecimal(d.real_qty), 2);
            }
            contents.AddRange(bp.GetText(bp.DashLine));
            // sheetTotal is printed with ToString, so its scale comes from the rounded sums, for
            // example "3.00".
            contents.AddRange(bp.GetTwoColumn("合计:", sheetTotal.ToString() + "\n"));
            contents.AddRange(bp.GetText("备注:" + master.memo + "\n"));
            contents.AddRange(bp.GetText("取货人签名:\n\n\n\n"));
            contents.AddRange(bp.GetText("收货人签名:\n\n\n\n"));
            var content = Encoding.UTF8.GetString(contents.ToArray());
            return content;
        }

        /// <summary>
        /// Copies item fields into the DTO. Note that purchase_spec becomes spec, purchase_tax
        /// becomes tax and avg_cost becomes cost_price.
        /// </summary>
        protected override DYItemDTO Convert2ItemDTO(DistinctInnerItemInfo item)
        {
            var dto = new DYItemDTO {
                item_no = item.item_no,                       //商品编号
                item_name = item.item_name,                   //商品名称
                item_rem = item.item_rem,                   //助记符
                item_supcust = item.item_supcust,             //供应商货号
                item_subno = item.item_subno,                 //子编码
                item_size = item.item_size,                   //颜色
                item_price = item.item_price,                 //吊牌价格
                spec = item.purchase_spec,                        //换算率
                tax = item.purchase_tax,                      //进项税率
                unit_no = item.unit_no,                       //单位
                pro_code1 = item.pro_code1,                   //属性
                pro_code2 = item.pro_code2,                   //适用季节
                pro_code3 = item.pro_code3,                   //货品流程
                pro_code4 = item.pro_code4,                   //波段
                pro_code5 = item.pro_code5,                   //上架时间
                pro_code6 = item.pro_code6,                   //其他属性
                stock_type = item.stock_type,                     //货品核算目标
                price = item.price,                           //要货价格
                cost_price = item.avg_cost,                   //成本价
                sale_price = item.sale_price,                 //零售价
                product_area = item.product_area,                 //产地
                stock_qty = item.stock_qty,                   //库存数量
                item_clsno = item.item_clsno,                 //商品类型
                main_supcust = item.main_supcust//主供应商
            };
            // package_ratio is read from the first matching item row. If no row matches,
            // FirstOrDefault yields null and this line throws.
            dto.package_ratio = Repository.t_bd_item_info.FirstOrDefault(p => p.item_no == dto.item_no).package_ratio;
            // Only suppliers flagged "S" are matched. When none is found, the name becomes an
            // empty string.
            var supcust = Repository.t_bd_supcust_info.FirstOrDefault(e => e.supcust_flag == "S" && e.supcust_no == dto.main_supcust);
            dto.main_supcustname = supcust != null ? supcust.sup_name : ""; //主供应商名称
            // As with package_ratio, a missing class row makes this line throw.
            dto.item_clsname = Repository.t_bd_item_cls.FirstOrDefault(e => e.item_clsno == dto.item_clsno).item_clsname;//商品类型名称
            return dto;
        }


        /// <summary>
        /// Nulls count as zero, except spec, which counts as 1. A spec of zero would divide by
        /// zero. sub_amt must be set before tax_amt and avg_rate, and sale_total before avg_rate.
        /// </summary>
        protected override void RefreshScanDetailDTO(DYDetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            // sub_amt is price times real_qty. sale_total uses real_qty plus send_qty.
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = ((d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0)));
            // Takes the tax already included in sub_amt. For example, sub_amt 113 with tax 0.13
            // gives 113 × 0.13 / 1.13 = 13.
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0)));
            var t = (d.sale_total ?? 0);
            // avg_rate is the margin over sale_total. For example, sale_total 200 and sub_amt 113
            // give 0.435. A zero sale_total divides by 1 instead, which yields −sub_amt.
            d.avg_rate = (t - (d.sub_amt ?? 0)) / (t == 0 ? 1 : t);
        }

        /// <summary>
        /// Uses the same formulas as RefreshScanDetailDTO but leaves large_qty untouched.
        /// </summary>
        protected override void RefreshItemDTO(DYItemDTO d)
        {
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = ((d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0)));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0)));
            var t = (d.sale_total ?? 0);
            d.avg_rate = (t - (d.sub_amt ?? 0)) / (t == 0 ? 1 : t);
        }

        /// <summary>
        /// Matches RefreshScanDetailDTO exactly, including the large_qty step.
        /// </summary>
        protected override void RefreshImportDetailDTO(DYDetailDTO d)
        {
            d.large_qty = (d.real_qty ?? 0) / (d.spec ?? 1);
            d.sub_amt = (d.price ?? 0) * (d.real_qty ?? 0);
            d.sale_total = ((d.sale_price ?? 0) * ((d.real_qty ?? 0) + (d.send_qty ?? 0)));
            d.tax_amt = ((d.sub_amt ?? 0) * (d.tax ?? 0) / (1 + (d.tax ?? 0)));
            var t = (d.sale_total ?? 0);
            d.avg_rate = (t - (d.sub_amt ?? 0)) / (t == 0 ? 1 : t);
        }
    }
}
