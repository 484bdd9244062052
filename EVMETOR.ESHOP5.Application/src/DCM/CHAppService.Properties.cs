/*
 * Supplies the column lists and approval steps that this sheet service passes to its generic base
 * service for t_im_sheet_master and t_im_sheet_detail rows. The update lists name the master and
 * detail columns written when a sheet is saved. GetMasterApproveProperties names the columns
 * written on approval. OnApproveMasterCommonProcess stamps those columns on the master, and
 * DealApproveReturnMasterDTO then copies the stamped values back into the DTO returned to the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using System.Linq.Expressions;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class CHAppService : BaseFSBusinessAppService<CHMasterDTO, CHDetailDTO, CHOrderDTO, CHItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// Each lambda selects a column of the master row. Approval columns such as approve_flag
        /// and confirm_man are not in this list; they are listed by GetMasterApproveProperties.
        /// </summary>
        private List<Expression<Func<t_im_sheet_master, object>>> GetCommonMasterUpdateProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();
            list.Add(e => e.branch_no);
            list.Add(e => e.memo);
            list.Add(e => e.order_man);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.supcust_no);
            list.Add(e => e.pay_date);
            list.Add(e => e.work_date);
            list.Add(e => e.sheet_amt);
            list.Add(e => e.voucher_no);
            list.Add(e => e.sale_way);
            list.Add(e => e.d_branch_no);
            return list;
        }

        /// <summary>
        /// For this sheet type the master update columns are exactly the common set, so a new
        /// master column to save goes into GetCommonMasterUpdateProperties.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var list = GetCommonMasterUpdateProperties();         
            return list;
        }

        /// <summary>
        /// Detail rows include sheet_no, so a row's link to its master sheet is among the columns
        /// written.
        /// </summary>
        private List<Expression<Func<t_im_sheet_detail, object>>> GetCommonDetailUpdateProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_detail, object>>>();
            list.Add(e => e.item_no);
            list.Add(e => e.large_qty);
            list.Add(e => e.memo);
            list.Add(e => e.order_qty);
            list.Add(e => e.orgi_price);
            list.Add(e => e.produce_date);
            list.Add(e => e.real_qty);
            list.Add(e => e.sale_price);
            list.Add(e => e.sheet_no);
            list.Add(e => e.sub_amt);
            list.Add(e => e.valid_date);
            list.Add(e => e.tax);
            list.Add(e => e.valid_price);
            list.Add(e => e.item_barcode);
            return list;
        }

        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            return GetCommonDetailUpdateProperties();
        }

        /// <summary>
        /// Sets work_date to the local server time, confirm_man to the operator id and approve_flag
        /// to Approved. branchNo is not read here.
        /// </summary>
        private void OnApproveMasterCommonProcess(CHMasterDTO dto, t_im_sheet_master master, string operId, string branchNo)
        {
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.voucher_no = dto.voucher_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
        }

        /// <summary>
        /// Reads work_date and time_stamp from the master, so it must run after the master has been
        /// stamped. The operator name comes from operName because the master stores only the id.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(CHMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// These columns match the ones OnApproveMasterCommonProcess sets beyond the copied
        /// identity fields. Keep the two methods in step.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();
            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            return list;
        }
    }
}
