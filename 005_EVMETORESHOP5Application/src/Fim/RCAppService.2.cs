using System;
using System.Linq;
using System.Data.Entity;
using System.Collections.Generic;

using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Common.Contract;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// Receipt (RC) sheet service: masters live in t_fm_charge_master and lines in
    /// t_fm_charge_detail; the overrides below are hooks called by the base sheet service.
    /// </summary>
    public class RCAppService : BaseSheetAppService<RCMasterDTO, RCDetailDTO, RCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        private ISheetNoService _sheetNoSrv;

        public RCAppService()
            : base(new RCValidator())
        {

            // Issues new sheet numbers with the RC prefix per branch, used only in
            // CreateNewMaster.
            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 设置打印次数
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            t_fm_charge_master master = this.Repository.t_fm_charge_master.Where(x => x.sheet_no == sheetNo).FirstOrDefault();
            // A null print_num counts as zero, so the first print stores 1.
            master.print_num = master.print_num.GetValueOrDefault() + 1;
            this.Repository.SaveChanges();
        }

        protected override RCMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            // Returns an empty DTO; no master field is copied from the entity here.
            return new RCMasterDTO();
        }

        protected override List<RCDetailDTO> GetDetailDTO(IQueryable<t_fm_charge_detail> details)
        {
            // Runs as a database projection; charge_name is a fixed label, so every line shows the
            // same name whatever its charge_no.
            IQueryable<RCDetailDTO> items = details.Select(p => new RCDetailDTO
            {
                flow_id = p.flow_id,
                row_id = p.row_id,
                sheet_no = p.sheet_no,
                sub_amt = p.sub_amt,
                charge_no = p.charge_no,
                remark =  p.remark,
                charge_name = "预收款"
            });
            return items.ToList();
        }

        /// <summary>
        /// Always returns exactly one footer row labelled 合计. With lines it carries the sum of
        /// sub_amt, e.g. 100, null and 50 give 150; with null or empty input sub_amt stays null.
        /// </summary>
        public override List<RCDetailDTO> GetFooterDTO(List<RCDetailDTO> details)
        {
            List<RCDetailDTO> footerItems = new List<RCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sum = 0;
                foreach(RCDetailDTO item in details)
                {
                    sum += item.sub_amt.GetValueOrDefault(0);
                }

                RCDetailDTO footerItem = new RCDetailDTO();
                footerItem.charge_no = "合计";
                footerItem.sub_amt = sum;
                footerItems.Add(footerItem);
            }
            // Only reached without lines; keeps a footer row present with a blank total.
            if (footerItems.Count == 0)
            {
                RCDetailDTO footerItem = new RCDetailDTO();
                footerItem.charge_no = "合计";
                footerItems.Add(footerItem);
            }
            return footerItems;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {

            // The master lookup compares the trimmed number exactly, while the line filter also
            // trims the stored sheet_no, so padded stored numbers still match their lines.
            sheetNo =sheetNo.Trim();
            Repository.t_fm_charge_master.Remove(Repository.t_fm_charge_master.Where(x => x.sheet_no == sheetNo).FirstOrDefault());

            // ToList loads the lines into memory so Trim runs in C#; the filter is applied
            // afterwards.
            var items=Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_charge_detail.RemoveRange(items);
            // Master and lines go in one SaveChanges; true only if at least one row was deleted.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            // Base logic runs first, then the total is rebuilt from the lines with nulls as zero,
            // e.g. 200 and 300.50 give 500.50; no lines give 0.
            base.BeforeNewSave(master, details, operId, branchNo);

            decimal? sheetAmt = 0;

            foreach (t_fm_charge_detail detail in details)
            {
                sheetAmt += detail.sub_amt ?? 0;
            }

            master.sheet_amt = sheetAmt;
        }

        protected override t_fm_charge_master CreateNewMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            // New receipts always start not approved, with oper_date and create_date at server
            // time; oper_id comes from the DTO, not from operId.
            t_fm_charge_master master = new t_fm_charge_master
            {
                branch_no = dto.branch_no,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                inout_flag = dto.inout_flag,
                is_internal = "0",
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                pay_date = dto.pay_date,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("RC", branchNo),
                trans_no = "RC",
                branch_flag = branchNo,
                create_date = DateTime.Now,
                create_branch = branchNo,
                create_operid = dto.oper_id,
                pay_way = dto.pay_way
            };
            return master;
        }

        protected override void DealNewReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;

            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;
            mstDTO.pay_way = master.pay_way;
        }

        protected override void DealUpdateReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.pay_way = master.pay_way;
        }

        protected override t_fm_charge_master CreateUpdateMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            // Fields set here but missing from GetMasterUpdateProperties, such as approve_flag and
            // time_stamp, are not in the update list.
            t_fm_charge_master master = new t_fm_charge_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                supcust_no = dto.sup_no,
                pay_date = dto.pay_date,
                inout_flag = dto.inout_flag,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                time_stamp = dto.time_stamp,
                approve_flag=ApproveFlag.NotApproved,
                pay_way = dto.pay_way
            };
            return master;
        }
        protected override t_fm_charge_detail CreateDetail(string sheetNo, RCDetailDTO dto)
        {
            t_fm_charge_detail detail = new t_fm_charge_detail
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                sub_amt = dto.sub_amt,
                charge_no = dto.charge_no,
                remark = dto.remark
            };
            return detail;
        }

        protected override List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            // On update only amount and remark of existing lines are in the list; charge_no and
            // row ids are not.
            return new List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_detail, object>>>{       
                e => e.sub_amt,e=>e.remark
            };
        }

        protected override List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>>{
                e => e.branch_no,e=>e.branch_flag,e=>e.memo,e=>e.sheet_amt,e=>e.supcust_no,e=>e.pay_date,e=>e.oper_id,e=>e.oper_date,e=>e.pay_way
            };
        }

        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            decimal? sheetAmt = 0;

            // Sums every line in details, not only added or updated ones.
            foreach (t_fm_charge_detail detail in details)
            {
                sheetAmt += detail.sub_amt ?? 0;
            }

            master.sheet_amt = sheetAmt;
        }

        protected override t_fm_charge_master CreateApproveMaster(RCMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // Only approve_flag, confirm_man and work_date are in the approve list
            // (GetMasterApproveProperties); the other fields here are not among them.
            t_fm_charge_master master = new t_fm_charge_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = dto.branch_flag,
                supcust_no = dto.sup_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                approve_flag=ApproveFlag.Approved,
            };
            return master;
        }

        protected override List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            return new List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>>{
                e => e.approve_flag, e => e.confirm_man, e => e.work_date
            };
        }

        protected override void DealApproveReturnMasterDTO(RCMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            // The approver is the acting operator, not a value from the DTO.
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
    }
}
