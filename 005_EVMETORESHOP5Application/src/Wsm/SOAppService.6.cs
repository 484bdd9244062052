using EVMETOR.Common.AppService;
using EVMETOR.Common.Security;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Infrastructure.PriorityHandlers;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core.AppService;
using EVMETOR.ESHOP5.Domain.Core.QueryParams;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Collections.Concurrent;
using EVMETOR.ESHOP5.Domain.Common.Contract.Cashier;
using EVMETOR.ESHOP5.Domain.Inc.Core;
using EVMETOR.ESHOP5.Domain.Mm.Core;
using EVMETOR.ESHOP5.Domain.Md.Core;
using EVMETOR.ESHOP5.Domain.Inc.AppService;
using EVMETOR.ESHOP5.Domain.Mm.AppService;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService : BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        #region 私有函数

        /// <summary>
        /// 生成小票(按数量打印)
        /// </summary>
        private void renderPosPrintQty(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:70%\">款号/品名</td><td  style=\"width:30%\" align=\"right\">数量</td></tr>");
            foreach (var det in details)
            {
                decimal real_qty = det.real_qty.HasValue ? det.real_qty.GetValueOrDefault() : 0;
                decimal send_qty = det.send_qty.HasValue ? det.send_qty.GetValueOrDefault() : 0;
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"left\">{0}/{1}</td></tr>", det.item_no.Trim(), det.item_name.Trim());
                // Math.Round uses banker's rounding, so 2.345 prints 2.34 and 2.355 prints 2.36. A
                // missing quantity prints 0.
                sb.AppendFormat("<tr><td  colspan=\"2\" align=\"right\">{0}", Math.Round(Convert.ToDecimal(real_qty), 2).ToString().Trim());
                if (send_qty > 0)
                {
                    sb.AppendFormat("(赠:{0})", Math.Round(Convert.ToDecimal(send_qty), 2).ToString().Trim());
                }
                sb.Append("</td></tr>");
                // Only the rounded sold quantity adds to total; gift quantities never do. total is
                // added to, not reset, so the caller's starting value carries through.
                total = total + Math.Round(Convert.ToDecimal(real_qty), 2);
            }
            sb.Append("</table>");
        }

        /// <summary>
        /// 生成小票(按金额打印)
        /// </summary>
        private void renderPosPrintAmt(PosPrintDTO printDto, SOMasterDTO master, List<SODetailDTO> details, StringBuilder sb, ref decimal total)
        {
            sb.Append("<table border=\"0\"  style=\"width:100%;font-size:" + printDto.fontSize + ";\" cellpadding=\"0\" cellspacing=\"0\">");
            sb.Append("<tr><td style=\"width:35%\">款号/品名</td><td style=\"width:15%\" align=\"right\">单价</td><td style=\"width:50%\" align=\"right\">金额</td></tr>");
            foreach (var det in details)
            {
                decimal valid_price = det.valid_price.HasValue ? det.valid_price.GetValueOrDefault() : 0;
                decimal sub_amt = det.sub_amt.HasValue ? det.sub_amt.GetValueOrDefault() : 0;
                sb.AppendFormat("<tr><td colspan=\"3\" align=\"left\">{0}/{1}</td></tr>",
                    det.item_no.Trim(), det.item_name.Trim());

                sb.AppendFormat("<tr><td colspan=\"2\" align=\"right\">{0}</td>", Math.Round(Convert.ToDecimal(valid_price), 2).ToString().Trim());
                    sb.AppendFormat("                  <td align=\"right\">{0}</td></tr>", Math.Round(Convert.ToDecimal(sub_amt), 2).ToString().Trim());
                // total sums the rounded line amounts, not price times quantity. For example,
                // 10.005 adds 10.00 and 10.015 adds 10.02.
                total = total + Math.Round(Convert.ToDecimal(sub_amt), 2);
            }
            sb.Append("</table>");
        }

        #endregion 私有函数

        #region 本应用自身的虚方法重写

        protected override t_wm_sheet_detail CreateDetail(string sheetNo, SODetailDTO dto)
        {
            return new t_wm_sheet_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                order_qty = 0,
                come_num=0,
                memo = dto.memo,
                real_qty = dto.real_qty,
                send_qty = dto.send_qty,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                valid_price = dto.valid_price,
                sale_price = dto.sale_price,
                orgi_price = dto.orgi_price,
                num1 = dto.num1,
                produce_date = dto.produce_date,
                valid_date = dto.valid_date,
                cost_price = dto.cost_price,
                package_ratio = dto.package_ratio,
                item_subno = dto.item_subno
            };
        }
        protected override t_wm_sheet_master CreateApproveMaster(SOMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master.
            if (dto == null)
                return null;
            return  new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                supcust_no = dto.cust_no,
                pay_way=dto.pay_way,
                pay_date=dto.pay_date,
                order_man = dto.sale_man,
                voucher_no=dto.voucher_no,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                confirm_man=operId,
                work_date = DateTime.Now,
                car_id=dto.car_id,
                approve_flag=ApproveFlag.Approved
            };
        }

        protected override void DealApproveReturnMasterDTO(SOMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Values stamped at approval are copied back so the caller sees the approval time and
            // stamp without reloading.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        protected override List<Expression<Func<t_wm_sheet_master, Object>>> GetMasterApproveProperties()
        {
            // These are the fields stamped for approval in CreateApproveMaster. Keep the two in
            // step.
            List<Expression<Func<t_wm_sheet_master, Object>>> properties = new List<Expression<Func<t_wm_sheet_master, Object>>>();
            properties.Add(e => e.approve_flag);
            properties.Add(e => e.confirm_man);
            properties.Add(e => e.work_date);
            return properties;
        }

        /// <summary>
        /// Steps run in order on the caller's list: prune empty lines, validate and save, combine
        /// component tags, auto-process, then the base check. Each step sees the pruned list. Any
        /// exception becomes err and returns false.
        /// </summary>
        protected override bool BeforeApprove(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // A line is dropped only when both real_qty and send_qty equal zero. A line with a
                // gift quantity and no sold quantity is kept.
                List<t_wm_sheet_detail> delDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0)
                    .ToList();
                if (delDetails != null && delDetails.Count > 0)
                {
                    foreach (var d in delDetails)
                    {
                        details.Remove(d);
                    }
                    // The empty-sheet check runs only when some lines were removed.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, delDetails, ref err, null))
                    {
                        return false;
                    }
                    // The pruned sheet is saved before tags are combined, so the stored details
                    // match what later steps work on.
                    if (!SaveUpdate(master, details, null, delDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                //合并组件吊牌
                if (!CombineStaToComponent(master, details, ref err))
                {
                    return false;
                }

                //自动加工
                if (sysSetSrv.GetSystemValByVarId("Open_Auto_Process", "0") == "1")
                {
                    if (!AutoProcessToComponent(master, details, ref err))
                    {
                        return false;
                    }
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch(Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public List<PriceDTO> GetValidBasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must hold a string under "supplyNo". A missing key or a non-string value
            // throws.
            string supplyNo = (string)queryParams["supplyNo"];
            List<PriceDTO> priceList = base.GetBasePrice(branchNo, supplyNo, itemNos);
            return priceList;
        }
        #endregion 本应用自身的虚方法重写

        #region 本应用自身的方法重写
        /// <summary>
        /// 根据查询条件过滤查询出来的单据
        /// </summary>
        public override List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp,
            int? pageIndex, int? pageSize, out int total)
        {
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            }
            // These filters are appended to the caller's list, so a list reused across calls gains
            // them again each time.
            queryExp.Add(e => e.trans_no == sheetType);//单据类型
            queryExp.Add(e => e.approve_flag == "1");//已经审核的
            // Passing false for the sort direction orders by sheet_no descending.
            IQueryable<t_wm_sheet_master> queryResult = this.Repository.Query<t_wm_sheet_master, string>(queryExp, e => e.sheet_no, false, pageIndex, pageSize, out total);
            List<object> list = this.Convert2SheetNoDTO(queryResult);
            return list;
        }

        /// <summary>
        /// 根据查询条件过滤查询出来的单据
        /// </summary>
        public List<object> QuerySheetNoList(string sheetType, string tradeType, List<Expression<Func<t_wm_sheet_master, bool>>> queryExp,
            string sort, bool isASC, int? pageIndex, int? pageSize, out int total)
        {
            if (queryExp == null)
            {
                queryExp = new List<Expression<Func<t_wm_sheet_master, bool>>>();
            }
            queryExp.Add(e => e.trans_no == sheetType);//单据类型
            queryExp.Add(e => e.approve_flag == "1");//已经审核的
            // A null or empty sort yields a null sort expression.
            Expression<Func<t_wm_sheet_master, object>> sortExpress = this.CreateOrderByExpressionByVoucher(sort);
            IQueryable<t_wm_sheet_master> queryResult = Repository.Query<t_wm_sheet_master, object>(queryExp, sortExpress, isASC, pageIndex, pageSize, out total);
            List<object> list = this.Convert2SheetNoDTOByOrder(queryResult, sort, isASC);
            return list;
        }

        protected override Expression<Func<t_wm_sheet_master, object>> CreateOrderByExpressionByVoucher(string sort)
        {
            Expression<Func<t_wm_sheet_master, object>> sortExpress = null;
            if (!string.IsNullOrEmpty(sort))
            {
                switch (sort)
                {
                    case "sheet_no":
                        sortExpress = e => e.sheet_no;
                        break;
                    case "order_status":
                        sortExpress = e => e.order_status;
                        break;
                    case "work_date":
                        // work_date is a value type. Wrapping it in an anonymous type avoids the
                        // boxing conversion to object, which Entity Framework cannot translate in
                        // an order-by.
                        sortExpress = e => new { work_date = e.work_date };
                        break;
                    case "cust_name":
                        // cust_name sorts by the customer number, not by the name.
                        sortExpress = e => e.supcust_no;
                        break;
                    case "memo":
                        sortExpress = e => e.memo;
                        break;
                    // An unknown sort key falls back to sheet_no.
                    default:
                        sortExpress = e => e.sheet_no;
                        break;
                }
            }
            return sortExpress;
        }
        #endregion
    }
}
