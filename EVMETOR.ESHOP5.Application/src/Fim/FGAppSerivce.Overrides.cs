/*
 * Supplies the charge-sheet details for a generic master/detail sheet service. It sets which
 * master columns approval writes and which master and detail columns an update writes. It also
 * deletes a sheet together with its lines, and reads a sheet's lines with a display name. The
 * property lists are built new on each call as lambda expressions for the base class to use.
 * SetPrintNumber and GetDetailBySheetNo work on the repository directly, apart from the base flow.
 */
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
    public partial class FGAppSerivce : BaseSheetAppService<FGMasterDTO, FGDetailDTO, FGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {

        public void SetPrintNumber(string sheetNo)
        {
            var master = Repository.t_fm_charge_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A sheet that was never printed has a null count, so the first call stores 1; a count
            // of 3 becomes 4.
            master.print_num = (master.print_num ?? 0) + 1;
            Repository.SaveChanges();
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterApproveProperties()
        {
            // Approval writes only these three master columns, so every other master field keeps
            // its stored value.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>()
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The master row is matched on this trimmed number against sheet_no as stored, while
            // detail rows are trimmed on both sides before comparing.
            sheetNo = sheetNo.Trim();
            this.Repository.t_fm_charge_master.RemoveRange(this.Repository.t_fm_charge_master.Where(x => x.sheet_no == sheetNo));
            // ToList loads every detail row into memory, so Trim and the comparison run in C#
            // rather than in the database query.
            var details = this.Repository.t_fm_charge_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            this.Repository.t_fm_charge_detail.RemoveRange(details);

            // Both removals are saved by one SaveChanges call, and the result is true when at
            // least one row was deleted.
            return this.Repository.SaveChanges() > 0;
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            // Updating a detail line writes only its amount and remark.
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>()
            {
                e=>e.sub_amt,
                e=>e.remark
            };
        }

        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>> GetMasterUpdateProperties()
        {
            // These master columns are handed to the base update. The approve flag is among them,
            // but the confirming operator and approval time are not.
            var properties = new List<System.Linq.Expressions.Expression<Func<t_fm_charge_master, object>>>();

            properties.Add(e => e.branch_no);
            properties.Add(e => e.branch_flag);
            properties.Add(e => e.memo);
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date);
            properties.Add(e => e.oper_id);
            properties.Add(e => e.oper_date);
            properties.Add(e => e.inout_flag);
            properties.Add(e => e.approve_flag);

            return properties;
        }

        /// <summary>
        /// 根据单号获取明细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public List<FGDetailDTO> GetDetailBySheetNo(string sheetNo)
        {
            // This is a left join on payment pay_way, so a line whose charge_no matches no payment
            // row still appears, and its charge_name falls back to the charge_no itself; for
            // example, code X1 with no match is shown as X1.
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
