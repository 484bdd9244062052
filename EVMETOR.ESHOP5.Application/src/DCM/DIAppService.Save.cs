/*
 * Save hooks for the adjustment sheet service. Before a new or updated sheet is handed to the base
 * save, each detail's sub_amt is recomputed as valid_price times real_qty. After saving, values
 * held on the saved master are copied into the DTO returned to the caller. The update path also
 * gets the set of master properties chosen for writing.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.DCM.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调整单
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO,t_im_sheet_master,t_im_sheet_detail>
    {


        /// <summary>
        /// Save 前处理
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            // Null price or quantity counts as 0; e.g. price 2.5 and qty 4 give sub_amt 10, while
            // a missing qty gives 0.
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            // The base call comes last so it receives details whose amounts are already computed.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Save 前处理
        /// </summary>
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null added or updated lists become empty ones, so the loops below run safely and the
            // base call gets non-null lists; deletedDetails is passed on as given.
            addedDetails = addedDetails ?? new List<t_im_sheet_detail>();
            updatedDetails = updatedDetails ?? new List<t_im_sheet_detail>();
            // The full, added and updated lists are each recomputed, so a detail found in several
            // lists gets the same value each time.
            foreach (var item in details)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in addedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            foreach (var item in updatedDetails)
            {
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// 新建Master
        /// </summary>
        protected override void DealNewReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Sheet number, timestamp, total amount and print count are taken from the saved
            // master, so the caller sees the values stored with it.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 修改Master
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // On update, only the modifier name and the master's timestamp are refreshed in the
            // returned DTO.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Each lambda picks a master property to be written when an existing sheet is updated.
            List<Expression<Func<t_im_sheet_master, object>>> properties = new List<Expression<Func<t_im_sheet_master, object>>>
            {
                e => e.branch_no,
                e => e.d_branch_no,
                e => e.memo,
                e => e.order_man,
                e => e.sheet_amt,
                e => e.supcust_no,
                e => e.pay_date,
                e => e.work_date,
                e => e.sheet_amt,
                e => e.voucher_no,
                e => e.sale_way
            };
            // A new list is built on each call.
            return properties;
        }
    }
}
