/*
 * Runs a second sheet service over the same charge master and detail tables, with its own PB DTOs
 * and PBValidator. Unlike the FC service, it has no before-save hooks, so this code never
 * recomputes sheet_amt from the detail lines. It also supplies no approve property list. Its Deal
 * hooks copy the same fields into the returned DTO as the FC ones.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class PBAppService : BaseSheetAppService<PBMasterDTO, PBDetailDTO, PBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        public PBAppService() : base(new PBValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// Returns an empty DTO; the master passed in is not read.
        /// </summary>
        protected override PBMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new PBMasterDTO();
        }

        protected override void DealNewReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            // sup_no is filled from supcust_no only after a new save.
            mstDTO.sup_no = master.supcust_no;
        }

        protected override void DealUpdateReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealApproveReturnMasterDTO(PBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // The confirming operator's id and name come from the call arguments, and isApproved
            // is set to true unconditionally.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
