using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FGAppSerivce : BaseSheetAppService<FGMasterDTO, FGDetailDTO, FGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        public FGAppSerivce()
            : base(new FGValidator())
        {
            _sheetNoSrv = new SheetNoService();
        }

        public void SetPrintNumber(string sheetNo)
        {
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A sheet that has never been printed has a null count, which becomes 1. A count of 3
            // becomes 4.
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        protected override FGMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new FGMasterDTO();
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            // Keep this list in step with the fields CreateApproveMaster sets: the approve flag,
            // the confirming operator and the approval time.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// Always returns exactly one summary row. A null or empty list gives that row with no
        /// amount; otherwise lines of 10.5, null and 4 give 14.5.
        /// </summary>
        public override List<FGDetailDTO> GetFooterDTO(List<FGDetailDTO> details)
        {
            List<FGDetailDTO> footers = new List<FGDetailDTO>();

            if (details != null && details.Count > 0)
            {
                decimal totalAmt = 0;
                foreach (var det in details)
                {
                    totalAmt += det.sub_amt.GetValueOrDefault(0);
                }
                footers.Add(new FGDetailDTO() { charge_no = "合计", sub_amt = totalAmt });
            }

            if (footers.Count == 0)
            {
                footers.Add(new FGDetailDTO() { charge_no = "合计" });
            }

            return footers;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The master lookup below compares this trimmed value exactly against the stored
            // number.
            sheetNo = sheetNo.Trim();
            this.Repository.t_fm_charge_master.Remove(this.Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // The lines are loaded first and then trimmed in memory, so stored sheet numbers with
            // padding still match the trimmed input.
            var details = this.Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_fm_charge_detail.RemoveRange(details);

            // Returns true when the save touches at least one row, whether master or lines.
            return this.Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);

            // Null line amounts count as zero, so lines of 20, null and 5 give a sheet amount of
            // 25. The base step runs first, and the total is set after it.
            decimal? totalSheetAmt = 0;
            foreach (var det in details)
            {
                totalSheetAmt += (det.sub_amt.GetValueOrDefault(0));
            }
            master.sheet_amt = totalSheetAmt;
        }

        protected override t_fm_charge_master CreateNewMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO gives a null master and no sheet number is drawn.
            if (dto == null) return null;

            t_fm_charge_master master = new t_fm_charge_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.inout_flag = dto.inout_flag;
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = dto.oper_id;
            master.pay_date = dto.pay_date;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;

            //业务数据库码
            master.sheet_no = this._sheetNoSrv.GetSheetNo("FG", branchNo);
            master.trans_no = "FG";
            master.branch_flag = branchNo;

            //单据创建信息
            master.create_date = DateTime.Now;
            master.create_branch = branchNo;
            master.create_operid = dto.oper_id;

            return master;
        }

        protected override void DealNewReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;

            mstDTO.sup_no = master.supcust_no;
        }

        protected override void DealUpdateReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_fm_charge_master CreateUpdateMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;

            // Saving an update sets the sheet back to not approved.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        protected override t_fm_charge_detail CreateDetail(string sheetNo, FGDetailDTO dto)
        {
            return new t_fm_charge_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark = dto.remark,
            };
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            // Only the amount and the remark of an existing line are listed for update. A line's
            // charge code and sheet number are not.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>()
            {
                e=>e.sub_amt,
                e=>e.remark
            };
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            // These master columns are handed to the base update. The approval fields are not
            // among them.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>();

            properties.Add(e => e.branch_no);
            properties.Add(e => e.branch_flag);
            properties.Add(e => e.memo);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.oper_id);
            properties.Add(e => e.oper_date);

            return properties;
        }

        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            
            // The total is rebuilt from every line passed in, not only the added or updated ones,
            // so the sheet amount matches the full set of lines.
            decimal? totalSheetAmt = 0;
            foreach (var det in details)
            {
                totalSheetAmt += (det.sub_amt.GetValueOrDefault(0));
            }
            master.sheet_amt = totalSheetAmt;
        }

        protected override t_fm_charge_master CreateApproveMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;

            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            //审核信息
            master.confirm_man = operId;
            // The approval time is taken on the server when the master is built, not from the
            // incoming DTO.
            master.work_date = System.DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        protected override void DealApproveReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        /// <summary>
        /// 根据单号获取明细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<FGDetailDTO> GetDetailBySheetNo(string sheetNo)
        {
            // This is a left join: a line whose charge code has no matching payment record still
            // appears, and its charge code is used as its name.
            var payments = from detail in Repository.t_fm_charge_detail
                           where detail.sheet_no == sheetNo
                           join payment in Repository.t_bd_payment_info
                              on detail.charge_no equals payment.pay_way into pt
                           from payemnt in pt.DefaultIfEmpty()
                           select new FGDetailDTO()
                           {
                               sheet_no = detail.sheet_no,
                               charge_no = detail.charge_no,
                               sub_amt = detail.sub_amt,
                               remark = detail.remark,
                               charge_name = payemnt == null ? detail.charge_no : payemnt.pay_name
                           };

            return payments.ToList();
        }
    }
}
