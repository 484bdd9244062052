/*
 * Maps cash fee sheets between the t_fm_cash_master/t_fm_cash_detail tables and their DTOs. It
 * overrides hooks of the base sheet service to build detail rows, total the fee amounts into the
 * master before saves, and fill the DTO that is returned. It also approves, deletes and counts
 * prints of a sheet, and works out which branches an operator may pick. Every method shares the
 * Repository context, and each one that writes calls SaveChanges itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Data;
using System.Data.Entity;

using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;

using EVMETOR.ESHOP5.Application.Core;

using EVMETOR.ESHOP5.Domain.Rtm;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class AOAppService
       : BaseSheetAppService<AOMasterDTO, AODetailDTO, AOOrderDTO, t_fm_cash_master, t_fm_cash_detail>
    {
        
        /// <summary>
        /// Finds the master by exact sheet_no and adds one to print_num. A null count counts as 0,
        /// so the first print stores 1.
        /// </summary>
        public void SetPrintNumber(string sheetNo)
        {
            var mst = Repository.t_fm_cash_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            mst.print_num = mst.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// Identity fields come from the caller's parameters. sheet_amt takes sheet_amount, the
        /// total set in BeforeNewSave.
        /// </summary>
        protected override void DealNewReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amount;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
        }

        /// <summary>
        /// sheet_no comes from the parameter, not the DTO, so every row is tied to the master being
        /// saved.
        /// </summary>
        protected override t_fm_cash_detail CreateDetail(string sheetNo, AODetailDTO dto)
        {
            t_fm_cash_detail d;
            d = new t_fm_cash_detail()
            {
                flow_id = dto.flow_id,
                row_id = dto.row_id,
                sheet_no = sheetNo,
                fee_amount = dto.fee_amount,
                fee_code = dto.fee_code,
                memo = dto.memo
            };

            return d;
        }

        protected override void BeforeNewSave(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo)
        {
            // The base hook runs first, and then the total is computed.
            base.BeforeNewSave(master, details, operId, branchNo);

            // 做单金额
            decimal? sheetAmt = 0;

            // The sum is a nullable decimal, so one null fee_amount makes the whole total null.
            // For example 10, null and 5 give null, and an empty list gives 0.
            foreach (t_fm_cash_detail d in details)
            {
                sheetAmt = sheetAmt + d.fee_amount;
            }
            master.sheet_amount = sheetAmt;
        }

        protected override void BeforeUpdateSave(t_fm_cash_master master, List<t_fm_cash_detail> details, List<t_fm_cash_detail> addedDetails, List<t_fm_cash_detail> deletedDetails, List<t_fm_cash_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // 做单金额
            decimal? sheetAmt = 0;

            // The loop walks the full details list, not only the added or updated rows, so the
            // total is rebuilt from scratch. For example, rows of 3 and 4 give 7 after any edit.
            foreach (t_fm_cash_detail d in details)
            {
                sheetAmt = sheetAmt + d.fee_amount;
            }
            master.sheet_amount = sheetAmt;
        }

        protected override AOMasterDTO GetMasterDTO(t_fm_cash_master master)
        {
            return new AOMasterDTO()
            {
              
              
            };
        }

        protected override List<AODetailDTO> GetDetailDTO(IQueryable<t_fm_cash_detail> details)
        {
            // This is an inner join on fee_code = code_id with type_no "IN", so details without a
            // matching code are dropped from the result. fee_code is trimmed for display.
            var detailsDTO = from p in details
                             join i in Repository.t_bd_base_code on p.fee_code equals i.code_id
                             where i.type_no == "IN"
                             select new AODetailDTO()
                             {
                                
                                 flow_id = p.flow_id,
                                 fee_code=p.fee_code.Trim(),
                                 dfgdfg = i.code_name,
                                 fee_amount = p.fee_amount,
                                 sheet_no = p.sheet_no,            
                                 memo = p.memo,
                                
                             };
            // The query runs on the database at the first ToList. Sorting by row_id and removing
            // duplicates with AODetailsDTOComparer then happen in memory.
            var a = detailsDTO.ToList().OrderBy(p => p.row_id).Distinct(new AODetailsDTOComparer()).ToList();
            return a;
        }

     

        public override AOMasterDTO ApproveSheet(AOMasterDTO mstDTO, List<AODetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // The master is reloaded by sheet number. BeforeApprove receives an empty detail list,
            // and if it returns false the method returns null with err as it was set.
            t_fm_cash_master mst = Repository.t_fm_cash_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
         
            List<t_fm_cash_detail> details = new List<t_fm_cash_detail>();
            if (!BeforeApprove(mst, details, operId, branchNo, ref err)) { return null; }

            // Stamps the approver, the current server time and the pay date taken from the
            // caller's DTO.
            mst.confirm_man = operId;
            mst.work_date = DateTime.Now;
            mst.pay_date = mstDTO.pay_date;

            // 审批标记
            mst.approve_flag = "1";

            
            Repository.SaveChanges();

            // Returns a freshly read DTO from GetMaster rather than the input DTO.
            return GetMaster(mst.sheet_no);
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            // Masters are matched on the trimmed number exactly. Details are compared after
            // trimming their stored sheet_no in memory, once the whole detail table is loaded, so
            // padded keys still match. The method returns false when nothing was removed.
            sheetNo = sheetNo.Trim();
            Repository.t_fm_cash_master.RemoveRange(Repository.t_fm_cash_master.Where(x => x.sheet_no == sheetNo));

            var detailsToRemove = Repository.t_fm_cash_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_cash_detail.RemoveRange(detailsToRemove);

            return Repository.SaveChanges() > 0;
        }

        protected override bool AfterNewSave(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo, ref string err)
        {


            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override void DealUpdateReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            //开方金额
            mstDTO.sheet_amt = master.sheet_amount;
            mstDTO.print_num = master.print_num;
            mstDTO.branch_no = master.branch_no;
        }

        public bool IsBranchHeader(string currentBranchNo)
        {
            // True only when a branch with this number has trade_type "1".
            var result = Repository.t_bd_branch_info.Where(a => (a.branch_no == currentBranchNo) && (a.trade_type == "1"));
            if (result.Any())
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Branches with trade_type "5" are always left out. What remains depends on the operator
        /// and the login branch.
        /// </summary>
        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            GrantBranch gb = new GrantBranch();
            string[] tradeTypeArr = new string[]{"5"};//不进行网点管权的网点类型  5:柜组
            var branchList = Repository.t_bd_branch_info.Where(t => !tradeTypeArr.Contains(t.trade_type));           
            // Operator "1001" gets IsAllBranch set to true and the full filtered list.
            if (operId == "1001")//admin 管理所有网点
            {
                gb.IsAllBranch = true;
            }
            else
            {
                gb.IsAllBranch = false;
                // For an area operator with an area number: logging in at "0000" gives branches
                // whose branch_clsno starts with the trimmed area number, for example area "01"
                // matches "0102". Any other login branch gives only that branch.
                if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    //网点管理员，按管理区域参照网点    2013-5-21 修改为管理区域可能不只当前网点
                    if (loginBranchNo == "0000")
                    {
                        branchList = branchList.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                    }
                    else
                    {
                        branchList = branchList.Where(t => t.branch_no == loginBranchNo);
                    }
                }
                else//非网点管理员，只能参照自己的网点
                {
                    branchList = branchList.Where(t => t.branch_no == loginBranchNo);
                }
            }

            // The query runs here, and the results are stored on the returned object.
            gb.GrantBranchList = branchList.ToList();
            return gb;
        }
        
    }
}
