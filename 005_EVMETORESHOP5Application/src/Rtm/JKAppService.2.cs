using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.WebApi.Base;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.WebApi.Rtm;

using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System.Linq;
using EVMETOR.ESHOP5.DbHelper;
using System.Data.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    #region 交款商户台账维护
    public partial class JKAppService : BaseSheetAppService<JKMasterDTO, JKDetailDTO, JKOrderDTO, t_rm_payin_master, t_rm_payin_detail>
    {
        private ISheetNoService _sheetNoSrv;
        private ISaleSettingService _saleSet;
        public JKAppService()
            : base(new JKValidator())
        {
            _sheetNoSrv = new SheetNoService();
            _saleSet = new SaleSettingService();
        }

        protected override JKMasterDTO GetMasterDTO(t_rm_payin_master master)
        {
            var mstDTO = new JKMasterDTO();
            return mstDTO;
        }

        /// <summary>
        /// Approving a sheet writes only the approval flag, the confirming operator and the work
        /// date.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterApproveProperties()
        {
            return new List<Expression<Func<t_rm_payin_master, object>>>
            {
                e=>e.approve_flag,
                e=>e.confirm_man,
                e=>e.work_date
            };
        }

        /// <summary>
        /// 获取交款商户明细的页脚
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<JKDetailDTO> GetFooterDTO(List<JKDetailDTO> details)
        {
            List<JKDetailDTO> listJKDTO = new List<JKDetailDTO>();
            if (details != null && details.Count > 0)
            {
                var i = 0.0M;
                foreach (var v in details)
                {
                    i += v.par_value.GetValueOrDefault(0);
                }
                listJKDTO.Add(new JKDetailDTO
                {
                    cashier_id = "合计",
                    par_value = i,
                });
            }

            // A null or empty list still yields one 合计 row, with par_value left unset.
            if (listJKDTO.Count == 0)
            {
                listJKDTO.Add(new JKDetailDTO()
                {
                    cashier_id = "合计"
                });
            }
            return listJKDTO;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // sheetNo must not be null. It is trimmed so it compares equal to the trimmed keys
            // used for the details below.
            sheetNo = sheetNo.Trim();
            var master = Repository.t_rm_payin_master.Remove(Repository.t_rm_payin_master.FirstOrDefault(x => x.sheet_no == sheetNo));
            // Details are filtered in memory after trimming the stored sheet_no, so rows padded
            // with spaces still match the trimmed argument.
            var details = Repository.t_rm_payin_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_rm_payin_detail.RemoveRange(details);
            // The master and its details are removed in one SaveChanges call. The result is true
            // when at least one row was deleted.
            return Repository.SaveChanges() > 0;
        }

        protected override void BeforeNewSave(t_rm_payin_master master, List<t_rm_payin_detail> details, string operId, string branchNo)
        {
            base.BeforeNewSave(master, details, operId, branchNo);
            decimal? amt = 0;
            foreach (var detail in details)
            {
                amt += (detail.par_value.GetValueOrDefault(0) * detail.rate.GetValueOrDefault(0));
            }
            master.sheet_amt = amt;
        }

        /// <summary>
        /// A null dto gives no master. The sheet number is drawn from the sheet number service with
        /// prefix "JK" for the login branch. The payment-type sums start at 0.
        /// </summary>
        protected override t_rm_payin_master CreateNewMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_rm_payin_master()
            {
                memo = dto.memo,
                approve_flag = ApproveFlag.NotApproved,
                oper_date = DateTime.Now,
                oper_id = dto.oper_id,
                com_flag = "0",
                time_stamp = dto.time_stamp,
                sheet_no = _sheetNoSrv.GetSheetNo("JK", branchNo),
                trans_no = "JK",
                branch_flag = branchNo,
                num1 = 0,
                num2 = 0,
                sheet_amt = 0,
                create_date = DateTime.Now,
                create_operid = dto.oper_id,
                create_branch = branchNo,
                branch_no = dto.branch_no,
                selldate = dto.selldate,
                payin_date = dto.payin_date,
                cheque = 0,
                ccard = 0,
                fcard = 0,
                gcert = 0,
                oncd = 0,
                opay = 0,
            };

            return master;
        }

        /// <summary>
        /// The returned DTO takes the generated sheet_no and the computed sheet_amt from the saved
        /// master.
        /// </summary>
        protected override void DealNewReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// The returned DTO takes the time_stamp and the recomputed sheet_amt from the saved
        /// master.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        protected override t_rm_payin_master CreateUpdateMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_rm_payin_master()
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                branch_flag = branchNo,
                memo = dto.memo,
                oper_date = dto.oper_date,
                oper_id = dto.oper_id,
                selldate = dto.selldate,
                payin_date = dto.payin_date,
                time_stamp = dto.time_stamp,
                approve_flag = ApproveFlag.NotApproved
            };
            return master;
        }


        /// <summary>
        /// amount is always 1. The DTO field cashier_id maps to the column casher_id.
        /// </summary>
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
            return new List<Expression<Func<t_rm_payin_detail, object>>> { 
                e=>e.casher_id,
                e=>e.rate,
                e=>e.pay_way,
                e=>e.par_value,
                e=>e.memo,
            };
        }

        /// <summary>
        /// sheet_amt is listed so that the total computed in BeforeUpdateSave is written back with
        /// the other edited fields.
        /// </summary>
        protected override List<Expression<Func<t_rm_payin_master, object>>> GetMasterUpdateProperties()
        {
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
            // The total is recomputed from the details passed in, using the same par_value × rate
            // rule as for a new sheet.
            decimal? amt = 0;
            foreach (var detail in details)
            {
                amt += (detail.par_value.GetValueOrDefault(0) * detail.rate.GetValueOrDefault(0));
            }
            master.sheet_amt = amt;
        }

        /// <summary>
        /// The confirming operator is the caller, not an id from the DTO. work_date is the server
        /// time at approval.
        /// </summary>
        protected override t_rm_payin_master CreateApproveMaster(JKMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            var master = new t_rm_payin_master()
            {
                sheet_no = dto.sheet_no,
                branch_flag = dto.branch_flag,
                branch_no = dto.branch_no,
                time_stamp = dto.time_stamp,
                confirm_man = operId,
                work_date = DateTime.Now,
                selldate = dto.selldate,
                approve_flag = ApproveFlag.Approved,
            };

            return master;
        }

        protected override void DealApproveReturnMasterDTO(JKMasterDTO mstDTO, t_rm_payin_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

        public bool getBranchesById(string loginBranchNo)
        {
            var branchService = new EVMETOR.ESHOP5.Domain.Bas.Implement.BranchService();
            var branch = branchService.GetBranchInfo(loginBranchNo);
            // True only when the branch's trimmed trade_type is "8".
            return branch.trade_type.Trim() == "8" ? true : false;
        }




        public List<JKDetailDTO> GetDPDTOBySelectedSupcustNo(string supcustNo, string branch_no, out string msg)
        {
            msg = string.Empty;
            return null;
        }

        public List<CashierDTO> QueryCashierById(string id, string branchNo)
        {
            // id and branchNo must not be null. Blank values return null rather than an empty
            // list.
            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // Operator 1001 is returned whatever its branch or cashier flag. Other matches are
            // substring matches on oper_id, ordered by oper_id.
            var op = Repository.t_sys_operator.Where(o => (o.oper_id.Contains(id.Trim()) && o.cashier_flag == "1" && o.branch_no == branchNo) || o.oper_id == "1001").OrderBy(o => o.oper_id)
                .Select(o => new CashierDTO { id = o.oper_id, name = o.oper_name.Trim() });
            return op.ToList();
        }

        public List<CashierDTO> QueryCashierById(string id, string branchNo, string status)
        {
            if (string.IsNullOrEmpty(id.Trim())) return null;
            if (string.IsNullOrEmpty(branchNo.Trim())) return null;
            // status narrows only the operator 1001 branch of the filter. Branch cashiers match
            // whatever their status.
            if (!string.IsNullOrEmpty(status))
            {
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

        /// <summary>
        /// total counts only the paged cashiers. Operator 1001 is appended after the page, so the
        /// list can hold pageSize + 1 entries.
        /// </summary>
        public List<CashierDTO> QueryCashiers(string query, string branchNo, int? pageIndex, int? pageSize, out int total)
        {
            var predicates = new List<Expression<Func<t_sys_operator, bool>>>();

            predicates.Add(e => e.cashier_flag == "1");
            predicates.Add(e => e.branch_no == branchNo);
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            var operators = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id, true, pageIndex, pageSize, out total);
            var ts = operators.Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).ToList();
            // FirstOrDefault gives null when no operator 1001 exists, and that null is still added
            // to the list.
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
                // Here status filters the paged cashiers. The appended operator 1001 is not
                // filtered by it.
                predicates.Add(e => e.oper_status.Contains(status));
            }
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                predicates.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            var operators = Repository.Query<t_sys_operator, string>(predicates, e => e.oper_id, true, pageIndex, pageSize, out total);
            var ts = operators.Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).ToList();
            var administrator = Repository.t_sys_operator.Where(a => a.oper_id == "1001").Select(e => new CashierDTO { id = e.oper_id, name = e.oper_name.Trim() }).FirstOrDefault();
            ts.Add(administrator);
            return ts;
        }

        #region 获取营销参数

        /// <summary>
        /// Each threshold is read from the sale settings on every access and is not cached here.
        /// </summary>
        public int JKUpAlert
        {
            get
            {
                return _saleSet.JKUpAlert();
            }
        }
        public int JKDownAlert
        {
            get
            {
                return _saleSet.JKDownAlert();
            }
        }
        public int JKDownAmt
        {
            get
            {
                return _saleSet.JKDownAmt();
            }
        }
        public int JKUpAmt
        {
            get
            {
                return _saleSet.JKUpAmt();
            }
        }
        public int JKAmtFs
        {
            get
            {
                return _saleSet.JKAmtFs();
            }
        }
        #endregion
    }
    #endregion
}
