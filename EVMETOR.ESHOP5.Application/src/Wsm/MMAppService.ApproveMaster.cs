/*
 * Customizes how this service approves a sheet and orders its detail lines. CreateApproveMaster
 * turns the incoming master DTO into an approved master entity. GetMasterApproveProperties lists
 * three master properties as expressions. DealApproveReturnMasterDTO copies approval results from
 * the master entity back onto the DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.MODEL;
using EVMETOR.ESHOP5.Domain.Wsm;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<
        MMMasterDTO,
        MMDetailDTO,
        MMOrderDTO,
        MMItemDTO,
        BaseBarcodeQtyDTO,
        t_wm_sheet_master,
        t_wm_sheet_detail>
    {
        protected override Expression<Func<t_wm_sheet_detail, object>> CreateDetailOrderByExpression(string order)
        {

            // The base selector is the default, so any order name not matched by a case below
            // keeps the base behaviour.
            var expr = base.CreateDetailOrderByExpression(order);

            switch (order)
            {
                // Each case wraps one detail column in an anonymous object; for example "tax"
                // gives e => new { e.tax }.
                case "orgi_price": expr = e => new { e.orgi_price }; break;
                case "valid_price": expr = e => new { e.valid_price }; break;
                case "order_qty": expr = e => new { e.order_qty }; break;
                case "large_qty": expr = e => new { e.large_qty }; break;
                case "tax": expr = e => new { e.tax }; break;
                case "cost_price": expr = e => new { e.cost_price }; break;
                case "send_qty": expr = e => new { e.send_qty }; break;
                case "sale_price": expr = e => new { e.sale_price }; break;
                case "num1": expr = e => new { e.num1 }; break;
                case "come_num": expr = e => new { e.come_num }; break;
                case "produce_date": expr = e => new { e.produce_date }; break;
                case "valid_date": expr = e => new { e.valid_date }; break;

            }
            return expr;

        }

        protected override t_wm_sheet_master CreateApproveMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master and nothing is built.
            if (dto == null) { return null; }
            // Only the listed fields are set; the approval fields are the Approved flag, the
            // operator as confirm_man and the current local time as work_date, while other carries
            // the DTO's deliveryAreaId.
            var master = new t_wm_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,

                valid_date = dto.valid_date,
                pay_date = dto.pay_date,
                order_man = dto.order_man,
                voucher_no = dto.voucher_no,

                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,

                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag = ApproveFlag.Approved,
                other = dto.deliveryAreaId
            };

            return master;
        }

        protected override void DealApproveReturnMasterDTO(MMMasterDTO mstDTO,
            t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The DTO takes work_date, time_stamp and sheet_amt from the master entity, and the
            // confirming operator's id and name from the parameters.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            // The DTO is marked approved whenever this method runs.
            mstDTO.isApproved = true;
            mstDTO.sheet_amt = master.sheet_amt;

        }

        protected override List<Expression<Func<t_wm_sheet_master, object>>> GetMasterApproveProperties()
        {
            // The three expressions match the three approval fields that CreateApproveMaster sets.
            var properties = new List<Expression<Func<t_wm_sheet_master, object>>>();
            properties.Add(e => e.approve_flag);//审核标志
            properties.Add(e => e.confirm_man);//审核人
            properties.Add(e => e.work_date);//业务日期
            return properties;
        }

    }
}
