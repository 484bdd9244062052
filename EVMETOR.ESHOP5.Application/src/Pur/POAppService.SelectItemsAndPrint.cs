/*
 * Lists items for purchase orders and prints purchase orders. SortList orders an item list by a
 * requested field and direction. GetParameter builds the branch and item-number SQL parameters,
 * adding wildcards unless an exact match is asked for. The two Convert2ItemDTO_ methods copy item
 * DTOs, taking spec from purchase_spec. The two print builders render an order either as an HTML
 * table for POS printing, hiding amounts from operators without price rights, or as text bytes
 * from BluetoothPrintHelper, which are returned as a UTF-8 string.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Net;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO, PODetailDTO, POOrderDTO, POItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// 排序
        /// </summary>
        /// <param name="items"></param>
        /// <param name="dicQueryParams"></param>
        /// <returns></returns>
        protected override List<POItemDTO> SortList(List<POItemDTO> items, Dictionary<string, object> dicQueryParams)
        {
            // Without a "sort" key the list goes to the else branch below and is ordered ascending
            // by item_no.
            if (dicQueryParams.ContainsKey("sort"))
            {
                // A null sort value falls back to item_no, and an empty string reaches the item_no
                // key set in the else branch further down.
                string sortField = dicQueryParams["sort"] != null ? Convert.ToString(dicQueryParams["sort"]) : "item_no";
                Func<POItemDTO, object> sortKey = null;
                // The order value is read through a run-time bound ToObject<string>() call, as on
                // a JSON token, so it must expose that method.
                var order = dicQueryParams["order"] != null ? ((dynamic)dicQueryParams["order"]).ToObject<string>() : "";
                // Only the exact string "asc" sorts ascending; "ASC", "desc", "" or a null order
                // all sort descending, because the comparison is case-sensitive.
                bool isAsc = order == "asc";
                if (!String.IsNullOrEmpty(sortField))
                {
                    // Any field name not listed here uses the item_no key. Keys are boxed to
                    // object, so OrderBy compares them with the default comparer, and null keys
                    // come first in ascending order.
                    switch (sortField)
                    {
                        case "item_no":
                            sortKey = p => p.item_no;
                            break;
                        case "item_subno":
                            sortKey = p => p.item_subno;
                            break;
                        case "item_name":
                            sortKey = p => p.item_name;
                            break;
                        case "unit_no":
                            sortKey = p => p.unit_no;
                            break;
                        case "item_size":
                            sortKey = p => p.item_size;
                            break;
                        case "item_rem":
                            sortKey = p => p.item_rem;
                            break;
                        case "price":
                            sortKey = p => p.price;
                            break;
                        case "sale_price":
                            sortKey = p => p.sale_price;
                            break;
                        case "stock_qty":
                            sortKey = p => p.stock_qty;
                            break;
                        default:
                            sortKey = p => p.item_no;
                            break;
                    }
                }
                else
                {
                    sortKey = p => p.item_no;
                }
                if (isAsc)
                {
                    // OrderBy is stable, so items with equal keys keep their input order. ToList
                    // builds a new list and leaves the caller's list as it was.
                    items = items.OrderBy(sortKey).ToList();
                }
                else
                {
                    items = items.OrderByDescending(sortKey).ToList();
                }
            }
            else { 
                // With no sort request the default is ascending by item_no.
                Func<POItemDTO, object> sortKey =p=>p.item_no ;            
                    items = items.OrderBy(sortKey).ToList();
             
            }
            return items;
        }
        
        /// <summary>
        /// 受控参数flex_print_purchase_spec处理
        /// </summary>
        /// <param name="items"></param>
        /// <returns></returns>
        private List<POItemDTO> Convert2ItemDTO_New(List<POItemDTO> items)
        {
            // Each item is projected into a new DTO in input order, and an empty input gives an
            // empty list. spec is filled from purchase_spec, not from item.spec, and any field not
            // listed keeps its default value.
            IEnumerable<POItemDTO> returnDtos = items
                .Select(item => new POItemDTO
                {
                    item_no = item.item_no,
                    item_name = item.item_name,
                    item_rem = item.item_rem,
                    item_supcust = item.item_supcust,
                    item_subno = item.item_subno,
                    item_size = item.item_size,
                    item_price = item.item_price,
                    spec = item.purchase_spec,
                    tax = item.tax,
                    item_brandname = item.item_brandname,
                    item_clsname = item.item_clsname,
                    unit_no = item.unit_no,
                    pro_code1 = item.pro_code1,
                    pro_code2 = item.pro_code2,
                    pro_code3 = item.pro_code3,
                    pro_code4 = item.pro_code4,
                    pro_code5 = item.pro_code5,
                    pro_code6 = item.pro_code6,
                    pro_code7 = item.pro_code7,
                    pro_code8 = item.pro_code8,
                    pro_code9 = item.pro_code9,
                    stock_type = item.stock_type,
                    price = item.price,
                    cost_price = item.cost_price,
                    sale_price = item.sale_price,
                    stock_qty = item.stock_qty,
                    place_no = item.place_no,
                    place_name = item.place_name,
                    package_ratio = item.package_ratio,
                    purchase_spec = item.purchase_spec,
                    product_area = item.product_area,
                    item_barcode = item.item_barcode,
                    color_id = item.color_id,
                    color_name = item.color_name,
                    size_id = item.size_id,
                    size_name = item.size_name,
                    item_picture = item.item_picture,
                    fabric_no = item.fabric_no,
                    lining_no = item.lining_no,
                    combine_sta = item.combine_sta,
                    fabric_name = item.fabric_name,
                    lining_name = item.lining_name,
                    sort_no = item.sort_no
                });

            // ToList runs the deferred projection now, so the returned list does not depend on
            // later changes to items.
            return returnDtos.ToList();
        }
        public override List<SqlParameter> GetParameter(string stockNo, Dictionary<string, object> queryParams)
        {
            // A missing isItemExactMatch key counts as false, which means a fuzzy match.
            bool isExactMatch = queryParams.ContainsKey("isItemExactMatch") ? SIConverter.TryBool( queryParams["isItemExactMatch"] ) : false;
            string swhere = queryParams.ContainsKey("itemNo") ? Convert.ToString(queryParams["itemNo"]) : "";
            // For example, itemNo "A12" becomes "%A12%", and a missing itemNo becomes "%%". With
            // an exact match the value is passed unchanged, so a missing itemNo then gives "".
            if (!isExactMatch) swhere = "%" + swhere + "%";

            // The names @branchno and @itemno must match the parameter names in the query text
            // these parameters are bound to.
            List<SqlParameter> parms = new List<SqlParameter>() { 
           new SqlParameter("@branchno",stockNo) ,           
           new SqlParameter("@itemno",swhere)
            };
            return parms;
        }

        /// <summary>
        /// Single-item counterpart of Convert2ItemDTO_New with fewer fields: barcode, color, size,
        /// picture, fabric, lining, combine_sta and sort_no are not copied and keep their defaults.
        /// spec again comes from purchase_spec.
        /// </summary>
        private POItemDTO Convert2ItemDTO_new(POItemDTO item)
        {
            POItemDTO itemDto = new POItemDTO()
            {
                item_no = item.item_no,
                item_name = item.item_name,
                item_rem = item.item_rem,
                item_supcust = item.item_supcust,
                item_subno = item.item_subno,
                item_size = item.item_size,
                item_price = item.item_price,
                spec = item.purchase_spec,
                tax = item.tax,
                unit_no = item.unit_no,
                pro_code1 = item.pro_code1,
                pro_code2 = item.pro_code2,
                pro_code3 = item.pro_code3,
                pro_code4 = item.pro_code4,
                pro_code5 = item.pro_code5,
                pro_code6 = item.pro_code6,
                pro_code7 = item.pro_code7,
                pro_code8 = item.pro_code8,
                pro_code9 = item.pro_code9,
                stock_type = item.stock_type,
                price = item.price,
                cost_price = item.cost_price,
                sale_price = item.sale_price,
                stock_qty = item.stock_qty,
                place_no = item.place_no,
                place_name = item.place_name,
                purchase_spec = item.purchase_spec,
                product_area = item.product_area,
                package_ratio = item.package_ratio,
                item_brandname = item.item_brandname,
                item_clsname = item.item_clsname
            };

            return itemDto;

        }
        /// <summary>
        /// 普通打印模版
        /// </summary>
        /// <param name="printDto"></param>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="currentOperId"></param>
        public override void CreatePosPrintContent(PosPrintDTO printDto, POMasterDTO master, List<PODetailDTO> details, string currentOperId = "")
        {
            // The HTML is built into one StringBuilder as a two-column table. The detail lines go
            // into a single full-width cell between the header rows and the total rows.
            StringBuilder printContent = new StringBuilder();
            //表格开始
            printContent.Append("<table border=\"0\" class=\"posprint\" style=\"width:" + printDto.tbWidth + ";font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            printContent.Append("<tr style=\"height:" + printDto.titleHeight + ";\"><td align=\"center\"  colspan=\"2\">采购订单</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            // Text fields are HTML-encoded before insertion. sheet_no, sup_name and branch_name
            // are trimmed directly, so they must not be null.
            printContent.Append("<tr><td  colspan=\"2\">No：" + WebUtility.HtmlEncode(master.sheet_no.Trim()) + "</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\">供应商：" + WebUtility.HtmlEncode(master.sup_name.Trim()) + "</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\">分店仓库：" + WebUtility.HtmlEncode(master.branch_name.Trim()) + "</td></tr>");
            // Date values are not encoded and are formatted by their default ToString for the
            // current culture.
            printContent.Append("<tr><td  colspan=\"2\">交货期限：" + master.valid_date.ToString() + "</td></tr>");
            // A null work_date prints as an empty value.
            printContent.Append("<tr><td  colspan=\"2\">审核时间：" + (master.work_date==null?"":master.work_date.ToString() )+ "</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\">审核人：" + (master.confirm_manName==null?"":WebUtility.HtmlEncode(master.confirm_manName.Trim())) + "</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\">制单人：" + WebUtility.HtmlEncode(master.oper_name) + "</td></tr>");
            // The print time comes from the server's local clock.
            printContent.Append("<tr><td  colspan=\"2\">打印时间：" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\">");
            decimal dtotalqty = 0;
            decimal dtotalamt = 0;
            //判断是否能看到价格
            OperGrantService operGrantService = new OperGrantService();
            // currentOperId is passed as given, including the empty default, to look up this
            // operator's price rights.
            List<PriceGrantType> priceRights = operGrantService.GetPriceRights(currentOperId);

            // Either the PriceDetail right or the ProtectCost right is enough to show prices.
            bool priceVisable = priceRights.Contains(PriceGrantType.PriceDetail) || priceRights.Contains(PriceGrantType.ProtectCost);
            // renderPosPrintQtyAndAmt appends the detail rows to the same builder and adds into
            // the totals through the ref parameters. The totals printed below are whatever it
            // accumulated.
            renderPosPrintQtyAndAmt(printDto, master, details, printContent,priceVisable, ref dtotalqty, ref dtotalamt);

            printContent.Append("</td></tr>");
            printContent.Append("<tr><td  colspan=\"2\" style=\"white-space: nowrap;overflow:hidden\"\">---------------------------------------------</td></tr>");
            printContent.Append("<tr><td  >合计数量：</td><td align=\"right\">" + dtotalqty + "</td></tr>");
            // The total quantity is always shown, but the total amount is replaced by *** unless
            // prices are visible.
            if(priceVisable)
                printContent.Append("<tr><td  >合计金额：</td><td align=\"right\">" + dtotalamt + "</td></tr>");
            else
                printContent.Append("<tr><td  >合计金额：</td><td align=\"right\">***</td></tr>");

            printContent.Append("<tr><td  colspan=\"2\">备注：" + WebUtility.HtmlEncode(master.memo) + "</td></tr>");
            //表格结束
            printContent.Append("</table>");
            // The result is handed back through printDto.content; the method returns nothing.
            printDto.content = printContent.ToString();
        }
        /// <summary>
        /// 生成蓝牙打印模版
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <returns></returns>
        public override string CreateBluetoothPrintContent(POMasterDTO master, List<PODetailDTO> details)
        {
            // Byte chunks from GetText are collected here and decoded as UTF-8 only at the end.
            List<byte> contentByte = new List<byte>();
            BluetoothPrintHelper printHelper = new BluetoothPrintHelper();
            contentByte.AddRange(printHelper.GetText("采购订单" + "\n"));
            StringBuilder firstPartStr = new StringBuilder();
            firstPartStr.Append(printHelper.DashLine2);
            // No HTML encoding is needed because the output is plain text, and sheet_no is used
            // without Trim.
            firstPartStr.Append("No:" + master.sheet_no + "\n");
            firstPartStr.Append("供应商:" + master.sup_name.Trim() + "\n");
            firstPartStr.Append("分店仓库:" + master.branch_name.Trim() + "\n");
            firstPartStr.Append("交货期限:" + master.valid_date.ToString() + "\n");
            firstPartStr.Append("审核时间:" + (master.work_date == null ? "" : master.work_date.ToString()) + "\n");
            // A null confirm_manName concatenates as an empty value.
            firstPartStr.Append("审核人:" + master.confirm_manName  + "\n");
            firstPartStr.Append("制单人:" + master.oper_name + "\n");
            firstPartStr.Append("打印时间:" + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\n");
            firstPartStr.Append(printHelper.DashLine2);
            contentByte.AddRange(printHelper.GetText(firstPartStr.ToString()));
            decimal dtotalqty = 0;
            decimal dtotalamt =0;
            // Header layout: the label, two tabs, then the quantity and amount captions each
            // padded to width 8.
            contentByte.AddRange(printHelper.GetText("款号/品名" + "\t\t" + "数量".PadLeft(8) + "金额".PadLeft(8) + "\n"));
            foreach (var item in details)
            {
                // Null quantities and amounts count as zero, both on the line and in the totals.
                decimal qty = item.real_qty ?? 0;
                decimal total = item.sub_amt ?? 0;
                decimal sendqty = item.send_qty ?? 0;
                contentByte.AddRange(printHelper.GetText(item.item_no + "/" + item.item_name + "\n"));
                // Math.Round on decimal uses banker's rounding to 2 places, so 2.345 prints as
                // 2.34 and 2.355 prints as 2.36.
                string goodqty = Math.Round(Convert.ToDecimal(qty), 2).ToString();
                // A gift quantity is appended in parentheses and also added to the quantity total.
                // For example, real_qty 10 and send_qty 2 print "10(赠:2)" and add 12 to dtotalqty,
                // while the amount comes only from sub_amt.
                if (sendqty > 0)
                {
                    goodqty += string.Format("(赠:{0})", Math.Round(Convert.ToDecimal(sendqty), 2).ToString().Trim()) ;
                    dtotalqty += Math.Round(Convert.ToDecimal(sendqty), 2);
                }
                // Each line pads quantity and amount to 10 characters. PadLeft never truncates, so
                // longer values push the columns out of line.
                contentByte.AddRange(printHelper.GetText("         " + "\t\t" + goodqty.PadLeft(10) + Math.Round(Convert.ToDecimal(total), 2).ToString().Trim().PadLeft(10) + "\n"));
                dtotalqty += Math.Round(Convert.ToDecimal(qty), 2);
                dtotalamt += Math.Round(Convert.ToDecimal(total), 2);
            }
            contentByte.AddRange(printHelper.GetText(printHelper.DashLine2));
            // The totals are the sums of the rounded per-line values, right-aligned in 20
            // characters.
            contentByte.AddRange(printHelper.GetText("合计数量:" + "\t\t" + dtotalqty.ToString().PadLeft(20) + "\n"));
            contentByte.AddRange(printHelper.GetText("合计金额:" + "\t\t" + dtotalamt.ToString().PadLeft(20) + "\n"));
            contentByte.AddRange(printHelper.GetText("备注:" + master.memo + "\n\n\n"));
            // The byte list is turned back into a string, so the caller receives text rather than
            // raw bytes.
            string printResult = Encoding.UTF8.GetString(contentByte.ToArray<byte>());
            return printResult;
        }
    }
}
