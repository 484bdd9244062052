/*
 * Supplies the sheet-specific hooks that the generic master/detail base service calls when it
 * creates, updates and returns sheets stored in t_rm_payin_master and t_rm_payin_detail. It also
 * deletes a sheet's rows directly. Before each save, the master's sheet_amt is recomputed from the
 * detail rows, and the property lists tell the base class which columns to write on update. The
 * remaining methods look up cashiers in t_sys_operator. Operator "1001" is added to those results
 * by a separate condition or query.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.WebApi.Rtm;

using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System.Linq;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region 交款商户台账维护
    public partial class JKAppService : BaseSheetAppService<JKMasterDTO, JKDetailDTO, JKOrderDTO, t_rm_payin_master, t_rm_payin_detail>
    {

        /// <summary>
        /// The master argument is not read, so callers get a JKMasterDTO holding only default
        /// values.
        /// </summary>
        protected override JKMasterDTO GetMasterDTO(t_rm_payin_master master)
        {
            var mstDTO = new JKMasterDTO();
            return mstDTO;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // The parameter is trimmed so that padded input still matches the master's sheet_no
            // exactly.
            sheetNo = sheetNo.Trim();
            var master = Repository.t_rm_payin_master.RemoveRange(Repository.t_rm_payin_master.Where(x => x.sheet_no == sheetNo));
            // ToList loads every detail row and then filters in memory, so the stored sheet_no can
            // be trimmed before it is compared.
            var details = Repository.t_rm_payin_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_payin_detail.RemoveRange(details);
            // Both removals are committed in one SaveChanges call. A sheet number that matches no
            // rows deletes nothing and returns false.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_rm_payin_master master, List<t_rm_payin_detail> details, string operId, string branchNo)
        {
            // The base hook runs before the total is recomputed, so sheet_amt set here is the
            // final value.
            base.BeforeNewSave(master, details, operId, branchNo);
            // sheet_amt is the sum of par_value × rate, and a missing value counts as zero. For
            // example, rows (100, 1.0) and (50, 0.9) give 100 + 45 = 145, and an empty list gives
            // 0.
            decimal? amt = 0;
            foreach (var detail in details)
            {
                amt += (detail.par_value.GetValueOrDefault(0) * detail.rate.GetValueOrDefault(0));
            }
            master.sheet_amt = amt;
        }

        protected override void DealNewReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            // The values come from the master after it is saved, so the caller receives the
            // assigned sheet_no, time_stamp and total. The operator fields come from the
            // parameters instead.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override void DealUpdateReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            // This mirrors the new-sheet hook so that create and update return the same fields.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }


        protected override t_rm_payin_detail CreateDetail(string sheetNo, JKDetailDTO dto)
        {
            var detail = new t_rm_payin_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                par_value = dto.par_value,
                rate = dto.rate,
                amount = 1,

                casher_id = dto.cashier_id,
                memo = dto.memo,
                pay_way = dto.pay_way,
            };


            return detail;
        }

        protected override List<Expression<Func<t_rm_payin_detail, object>>> GetDetailUpdateProperties()
        {
            // These are the detail columns handed to the base class for updates. amount, row_id
            // and flow_id are not among them.
            return new List<Expression<Func<t_rm_payin_detail, object>>> { 
                e=>e.casher_id,
                e=>e.rate,
                e=>e.pay_way,
                e=>e.par_value,
                e=>e.memo,
            };
        }

        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterUpdateProperties()
        {
            // sheet_amt is listed, so the total recomputed in BeforeUpdateSave is among the
            // written columns.
            return new List<Expression<Func<t_rm_payin_master, object>>>
            {
                e=>e.branch_flag,
                e=>e.memo,
                e=>e.selldate,
                e=>e.payin_date,
                e => e.sheet_amt,
                e=>e.oper_id,
                e=>e.oper_date,
                e=>e.branch_no
            };
        }


        protected override void BeforeUpdateSave(t_rm_payin_master master, List<t_rm_payin_detail> details, List<t_rm_payin_detail> addedDetails, List<t_rm_payin_detail> deletedDetails, List<t_rm_payin_detail> updatedDetails,
           string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            // The total is summed over the full details list, not only over the added or updated
            // rows.
            decimal? amt = 0;
            foreach (var detail in details)
            {
                amt += (detail.par_value.GetValueOrDefault(0) * detail.rate.GetValueOrDefault(0));
            }
            master.sheet_amt = amt;
        }

        public bool getBranchesById(string loginBranchNo)
        {
            var branchService = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            var branch = branchService.GetBranchInfo(loginBranchNo);
            // Returns true only when the branch's trimmed trade_type equals "8".
            return branch.trade_type.Trim() == "8" ? true : false;
        }




        public List<CashierDTO> QueryCashierById(string id, string branchNo)
        {
            // A blank id or branch returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // A row matches if it is a branch cashier ("1" flag) whose oper_id contains the
            // trimmed id, or if it is operator "1001". "1001" is included regardless of branch or
            // flag, and results are ordered by oper_id.
            var op = Repository.t_sys_operator.Where(o => (o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1" && o.branch_no == branchNo) || o.oper_id == "1001").OrderBy(o => o.oper_id)
                .Select(o => new CashierDTO { id = o.oper_id, name = o.oper_name.Trim() });
            return op.ToList();
        }

        public List<CashierDTO> QueryCashierById(string id, string branchNo, string status)
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // An empty status gives the same query as the two-argument overload.
            if (!string.IsNullOrEmpty(status))
            {
                // The status filter applies only to operator "1001". Matching cashiers are
                // returned whatever their oper_status.
                var op = Repository.t_sys_operator.Where(o => (o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1" && o.branch_no == branchNo) || (o.oper_id == "1001" && o.oper_status.Contains(status))).OrderBy(o => o.oper_id)
           .Select(o => new CashierDTO { id = o.oper_id, name = o.oper_name.Trim() });
                return op.ToList();
            }
            else
            {
                var op = Repository.t_sys_operator.Where(o => (o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1" && o.branch_no == branchNo) || o.oper_id == "1001").OrderBy(o => o.oper_id)
            .Select(o => new CashierDTO { id = o.oper_id, name = o.oper_name.Trim() });
                return op.ToList();
            }
        }

        public List<CashierDTO> QueryCashiers(string query, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_sys_operator, bool>>>();

            // Each predicate is passed to Repository.Query together with the oper_id ordering and
            // the paging arguments, and total is taken from that call.
            predicates.Add(e => e.cashier_flag == "1");
            predicates.Add(e => e.branch_no == branchNo);
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // The trimmed query is matched against either the operator id or the name.
                predicates.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            var operators = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id, true, pageIndex, pageSize, out total);
            var ts = operators.Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).ToList();
            // Operator "1001" is read outside the paged query and appended after the page. The
            // list can therefore hold one more entry than pageSize, total does not count it, and
            // if no such row exists a null entry is added.
            var administrator = Repository.t_sys_operator.Where(a => a.oper_id == "1001").Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).FirstOrDefault();
            ts.Add(administrator);

            return ts;
        }

        public List<CashierDTO> QueryCashiers(string query, string branchNo, string status, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_sys_operator, bool>>>();

            predicates.Add(e => e.cashier_flag == "1");
            predicates.Add(e => e.branch_no == branchNo);
            if (!string.IsNullOrEmpty(status))
            {
                // Here status narrows the paged cashiers, but the appended "1001" entry is not
                // checked against it.
                predicates.Add(e => e.oper_status.Contains(status));
            }
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            var operators = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id, true, pageIndex, pageSize, out total);
            var ts = operators.Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).ToList();
            // As in the overload without status, operator "1001" is fetched outside the paged
            // query and appended after the page.
            var administrator = Repository.t_sys_operator.Where(a => a.oper_id == "1001").Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).FirstOrDefault();
            ts.Add(administrator);
            return ts;
        }

        #region 获取营销参数

        #endregion
    }
    #endregion
}
