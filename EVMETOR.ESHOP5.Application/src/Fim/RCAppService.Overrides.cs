/*
 * Fills in the charge-sheet hooks that the generic sheet service base calls for t_fm_charge_master
 * and t_fm_charge_detail rows. Details are projected to DTOs with a one-row total footer, and DTOs
 * become detail entities on save. Before an update, the master sheet_amt is recomputed from the
 * details. Deletion removes the master and its details in one save, and the print counter is
 * bumped separately.
 */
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
    public partial class RCAppService : BaseSheetAppService<RCMasterDTO, RCDetailDTO, RCOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {

        public RCAppService()
            : base(new RCValidator())
        {

            _sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 设置打印次数
        /// </summary>
        /// <param name="sheetNo"></param>
        public void SetPrintNumber(string sheetNo)
        {
            t_fm_charge_master master = this.Repository.t_fm_charge_master.Where(x => x.sheet_no == sheetNo).FirstOrDefault();
            // A null print_num counts as 0, so the first print stores 1.
            master.print_num = master.print_num.GetValueOrDefault() + 1;
            this.Repository.SaveChanges();
        }

        protected override RCMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new RCMasterDTO();
        }

        protected override List<RCDetailDTO> GetDetailDTO(IQueryable<t_fm_charge_detail> details)
        {
            // The projection runs in the database when ToList executes, and charge_name is the
            // same fixed text for every row.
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

        public override List<RCDetailDTO> GetFooterDTO(List<RCDetailDTO> details)
        {
            // The result always holds exactly one row, with the total label in charge_no; for null
            // or empty input its sub_amt stays null.
            List<RCDetailDTO> footerItems = new List<RCDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sum = 0;
                foreach(RCDetailDTO item in details)
                {
                    // Null amounts add 0, so amounts of 10, null and 5.5 give a footer of 15.5.
                    sum += item.sub_amt.GetValueOrDefault(0);
                }

                RCDetailDTO footerItem = new RCDetailDTO();
                footerItem.charge_no = "合计";
                footerItem.sub_amt = sum;
                footerItems.Add(footerItem);
            }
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

            sheetNo =sheetNo.Trim();
            // Master rows must match the trimmed number exactly, while details are loaded into
            // memory and compared after their stored sheet_no is trimmed too. Both removals go out
            // in the single SaveChanges, so the result is true when at least one row was deleted.
            Repository.t_fm_charge_master.RemoveRange(Repository.t_fm_charge_master.Where(x => x.sheet_no == sheetNo));

            var items=Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_charge_detail.RemoveRange(items);
            return Repository.SaveChanges() > 0;
        }

        protected override t_fm_charge_detail CreateDetail(string sheetNo, RCDetailDTO dto)
        {
            // sheet_no comes from the parameter, not the DTO, so each row is tied to the sheet
            // being saved.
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

        protected override List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            // Only these master columns are written on update; any other column keeps its stored
            // value.
            return new List<System.Linq.Expressions.Expression<System.Func<t_fm_charge_master, object>>>{
                e => e.branch_no,e=>e.branch_flag,e=>e.memo,e=>e.sheet_amt,e=>e.supcust_no,e=>e.pay_date,e=>e.oper_id,e=>e.oper_date,e=>e.pay_way
            };
        }

        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // This runs after the base hook and overwrites whatever sheet_amt was sent: details of
            // 100 and a null amount give 100.
            decimal? sheetAmt = 0;

            foreach (t_fm_charge_detail detail in details)
            {
                sheetAmt += detail.sub_amt ?? 0;
            }

            master.sheet_amt = sheetAmt;
        }

    }
}
