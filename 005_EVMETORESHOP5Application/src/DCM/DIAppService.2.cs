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
using EVMETOR.ESHOP5.Infrastructure.Data;
using EVMETOR.ESHOP5.Infrastructure.Repository;
using EVMETOR.ESHOP5.Infrastructure.UnitOfWork;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调整单
    /// </summary>
    public partial class DIAppService : BaseFSBusinessAppService<DIMasterDTO, DIDetailDTO, DIOrderDTO, DIItemDTO, BaseBarcodeQtyDTO,t_im_sheet_master,t_im_sheet_detail>
    {
        private IDISetting _diSetSrv;

        private ISheetNoService _sheetNoSrv;

        private IDOSetting _doSetSrv;
        private ISysSettingService _sysSetSrv;
        private bool isZBInOut;

        public bool IsZBInOut { get { return isZBInOut; } }
        public DIAppService()
            : base(new DIValidator())
        {
            _diSetSrv = new DISetting();
            _doSetSrv = new DOSetting();
            _sheetNoSrv = new SheetNoService();
            _sysSetSrv = new SysSettingService();
            // Read once per instance: only the exact value "1" turns head-office in/out control
            // on, and a missing setting defaults to "0" (off). Later changes to the setting are
            // not seen by an existing service.
            isZBInOut = _sysSetSrv.GetSystemValByVarId("dcm_in_out", "0").Equals("1");
        }

        protected virtual IDIValidator Validator
        {
            get
            {
                // The constructor passes a DIValidator, so this cast holds only while
                // SheetValidator stays an IDIValidator.
                return (IDIValidator)SheetValidator;
            }
        }


        /// <summary>
        /// Save 前处理
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (var item in details)
            {
                // Recompute the line amount from price and quantity, overwriting the sub_amt
                // copied from the DTO in CreateDetail. A null price or quantity counts as 0, so
                // the amount becomes 0. Example: price 2.5 and quantity 4 give 10.
                item.sub_amt = item.valid_price.GetValueOrDefault() * item.real_qty.GetValueOrDefault();
            }
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Save 前处理
        /// </summary>
        protected override void BeforeUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo)
        {
            // Null lists become empty ones so the loops below do not throw, and the replaced lists
            // are what the base class receives.
            addedDetails = addedDetails ?? new List<t_im_sheet_detail>();
            updatedDetails = updatedDetails ?? new List<t_im_sheet_detail>();
            // All three lists are recomputed, so a line held in more than one list gets the same
            // amount each time.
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
        protected override t_im_sheet_master CreateNewMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO yields a null master rather than an exception.
            if (dto == null)
            {
                return null;
            }
            t_im_sheet_master master = new t_im_sheet_master()
            {
                branch_no = dto.branch_no,
                order_man = dto.order_man,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                d_branch_no=dto.d_branch_no,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                voucher_no= dto.voucher_no
            };
            // The number is drawn with the "DI" prefix for the operator's branch (branchNo), not
            // dto.branch_no, and branchNo is also stored as branch_flag.
            master.sheet_no = _sheetNoSrv.GetSheetNo("DI",branchNo);
            master.branch_flag = branchNo;
            master.approve_flag = ApproveFlag.NotApproved;
            master.order_status = OrderStatus.Not;
            // Every new sheet is stamped with these fixed db_no and trans_no values.
            master.db_no = "+";
            master.trans_no = "DI";
            return master;
        }

        /// <summary>
        /// 修改Master
        /// </summary>
        protected override t_im_sheet_master CreateUpdateMaster(DIMasterDTO dto, string operId, string branchNo)
        {
            t_im_sheet_master master = new t_im_sheet_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                d_branch_no=dto.d_branch_no,
                voucher_no=dto.voucher_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                order_man = dto.order_man,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved,
            };
            return master;
        }

        /// <summary>
        /// 新建Master
        /// </summary>
        protected override void DealNewReturnMasterDTO(DIMasterDTO mstDTO, t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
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
            // On update only these two fields are refreshed, and the rest of the returned DTO
            // keeps what the caller sent.
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }

        /// <summary>
        /// 新建Detail
        /// </summary>
        protected override t_im_sheet_detail CreateDetail(string sheetNo, DIDetailDTO dto)
        {
            t_im_sheet_detail detail = new t_im_sheet_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                item_no = dto.item_no,
                large_qty = dto.large_qty,
                memo = dto.memo,
                real_qty = dto.real_qty,
                sheet_no=sheetNo,
                sub_amt = dto.sub_amt,
                tax = dto.tax,
                sale_price = dto.sale_price,
                valid_price = dto.price,
                produce_date = dto.produce_date,
                valid_date = dto.valid_date
            };
            return detail;
        }

        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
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
            return properties;
        }
    }
}
