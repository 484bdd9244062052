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
    public class AOAppService
       : BaseSheetAppService<AOMasterDTO, AODetailDTO, AOOrderDTO, t_fm_cash_master, t_fm_cash_detail>
    {
        
        private ISheetNoService _sheetNoSrv;

        public AOAppService()
            : base(new AOValidator())
        {
            _sheetNoSrv = new EVMETOR.ESHOP5.Domain.Common.Implement.SheetNoService();
        }

        public void SetPrintNumber(string sheetNo)
        {
            var mst = Repository.t_fm_cash_master.FirstOrDefault(x => x.sheet_no == sheetNo);
            // A null print count is treated as 0, so the first print stores 1.
            mst.print_num = mst.print_num.GetValueOrDefault() + 1;
            Repository.SaveChanges();
        }

        /// <summary>
        /// A fresh sheet number is requested each time a new master is built. A null dto yields
        /// null.
        /// </summary>
        protected override t_fm_cash_master CreateNewMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_fm_cash_master mst = new t_fm_cash_master();

            //开户行编号
            mst.branch_no = dto.branch_no;
            mst.account_no = "";

            //备注
            mst.memo = dto.memo;

            //审核标记
            mst.approve_flag = ApproveFlag.NotApproved;

            //操作日期
            mst.oper_date = DateTime.Now;

            // 操作员
            mst.oper_id = operId;

            // 通存通兑标记
            mst.com_flag = "0";

            // 币种
            mst.coin_no = "RMB";

            //时间戳
            mst.time_stamp = dto.time_stamp;

            // 单号
            mst.sheet_no = _sheetNoSrv.GetSheetNo("AO", branchNo);

            // 业务类型编号
            mst.trans_no = "AO";

            mst.order_man = dto.order_man;


            mst.pay_way = dto.pay_way;
            // 柜组
            mst.branch_flag = branchNo;

            // 收付标记
            mst.inout_flag = dto.inout_flag;
            // 付款时间
            mst.pay_date = dto.pay_date;
            return mst;
        }

        /// <summary>
        /// Copies generated and computed values, such as the sheet number and total, back to the
        /// DTO returned to the caller.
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
        /// flow_id and row_id are copied from the DTO as given and are not renumbered here.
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
            base.BeforeNewSave(master, details, operId, branchNo);

            // 做单金额
            decimal? sheetAmt = 0;

            // The total is a nullable sum, so one null fee_amount makes the whole total null. For
            // example, 10 + null + 5 gives null, not 15. An empty detail list gives 0.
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

            // Same nullable sum as on create. It runs over the full current detail list, not the
            // added or updated subsets, so the total reflects every remaining line.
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
            // Sorting and de-duplication run in memory after the query. Distinct keeps the first
            // row of each group the comparer treats as equal, in row_id order. The inner join
            // already drops lines whose fee_code has no "IN" base code, and repeats a line once
            // for each matching base code.
            var a = detailsDTO.ToList().OrderBy(p => p.row_id).Distinct(new AODetailsDTOComparer()).ToList();
            return a;
        }

     

        public override AOMasterDTO ApproveSheet(AOMasterDTO mstDTO, List<AODetailDTO> detDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            t_fm_cash_master mst = Repository.t_fm_cash_master.FirstOrDefault(x => x.sheet_no == mstDTO.sheet_no);
         
            List<t_fm_cash_detail> details = new List<t_fm_cash_detail>();
            // BeforeApprove reads only the master's sheet number, so an empty detail list is
            // enough here. A false result returns null with err set.
            if (!BeforeApprove(mst, details, operId, branchNo, ref err)) { return null; }

            mst.confirm_man = operId;
            mst.work_date = DateTime.Now;
            mst.pay_date = mstDTO.pay_date;

            // 审批标记
            mst.approve_flag = "1";

            
            Repository.SaveChanges();

            // Reloads the master after saving so the caller sees the persisted state.
            return GetMaster(mst.sheet_no);
        }

        /// <summary>
        /// Runs the sheet-status procedure and blocks approval if any returned row has err "-1" or
        /// audit_status "2", "3" or "4". Statuses "0", "1" and any other value let that row pass.
        /// An empty result set lets approval go ahead.
        /// </summary>
        protected override bool BeforeApprove(t_fm_cash_master master, List<t_fm_cash_detail> details, string operId, string branchNo, ref string err)
        {
             SqlParameter[] param = new SqlParameter[]
            {
                new SqlParameter("@sheet_id",SqlDbType.VarChar,2),
                new SqlParameter("@sheet_no",SqlDbType.VarChar,20),
                
            };
            // The sheet type passed to the procedure is the first two characters of the sheet
            // number. A sheet number shorter than two characters makes Substring throw.
            param[0].Value = master.sheet_no.Substring(0, 2);
            param[1].Value = master.sheet_no;
            

            List<AuditTabResult> result = Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", param).ToList();
            string retCode = "";
            string retStatus = "";
            foreach (AuditTabResult a in result)
            {
                retCode = a.err.ToString();
                string retApproveFlag = a.approve_flag.ToString();
                retStatus = a.audit_status.ToString();
                if (retCode == "-1")
                {
                     err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                     return false;
                
                }
                if (retStatus == "0")
                {
                    continue;
                }
                else if (retStatus == "1")
                {
                    continue;
                }
                else if (retStatus == "2")
                {
                    err = "审批不通过，不能进行审核！";
                    return false;
                }
                else if (retStatus == "3")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
                else if (retStatus == "4")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;

                }

            }

            return true;
        }

        public override List<AODetailDTO> GetFooterDTO(List<AODetailDTO> details)
        {
            List<AODetailDTO> footers = new List<AODetailDTO>();
            if (details != null && details.Count > 0)
            {

                // 做单金额
                decimal sumAmt = 0;

                foreach (AODetailDTO d in details)
                {
                    sumAmt += d.fee_amount.GetValueOrDefault(0);
                }

                AODetailDTO a = new AODetailDTO()
                {
                    fee_code = "合计",
                    fee_amount = sumAmt
                };
                footers.Add(a);
            }

            // Exactly one footer row is always returned. With null or empty details it carries the
            // label only and no amount.
            if (footers.Count == 0)
            {
                AODetailDTO a = new AODetailDTO()
                {
                    fee_code = "合计"
                };
                footers.Add(a);
            }
            return footers;
        }

        public override bool DeleteSheet(string sheetNo, string operId, string branchNo, ref string err)
        {
            sheetNo = sheetNo.Trim();
            Repository.t_fm_cash_master.Remove(Repository.t_fm_cash_master.FirstOrDefault(x => x.sheet_no == sheetNo));

            // The detail filter runs in memory after ToList, so stored sheet numbers are compared
            // after trimming.
            var detailsToRemove = Repository.t_fm_cash_detail.ToList().Where(x => x.sheet_no.Trim() == sheetNo);
            Repository.t_fm_cash_detail.RemoveRange(detailsToRemove);

            // Returns true only when at least one row was actually written.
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

        /// <summary>
        /// The update rebuilds the master from the DTO. The approval flag resets to not approved,
        /// and the operator and date are replaced with the current ones.
        /// </summary>
        protected override t_fm_cash_master CreateUpdateMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            t_fm_cash_master mst = new t_fm_cash_master()
            {
                // 单号
                sheet_no = dto.sheet_no,

                // 收款账户
                account_no = "",

                // 业务类型编号（2位数字） 参考serverconnect.t_base_trans_type
                trans_no = "AO",


                // 开户行编号
                branch_no = dto.branch_no,

                //备注
                memo = dto.memo,

                // 审批标记
                approve_flag = ApproveFlag.NotApproved,

                // 操作日期
                oper_date = DateTime.Now,
                // 币种
                coin_no = "RMB",
                // 营业员
                oper_id = operId,

                //时间戳
                time_stamp = dto.time_stamp,
                order_man = dto.order_man,
                pay_way = dto.pay_way,

                // 网点编号
                branch_flag = branchNo,
                // 收付标记
                inout_flag = dto.inout_flag,
                //付款时间
                pay_date = dto.pay_date,
            };
            return mst;
        }

        /// <summary>
        /// Builds the master with the approved flag, the current time as work_date and the
        /// approving operator as confirm_man.
        /// </summary>
        protected override t_fm_cash_master CreateApproveMaster(AOMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null) return null;
            t_fm_cash_master mst = new t_fm_cash_master()
            {
                sheet_no = dto.sheet_no,

                branch_no = dto.branch_no,   // 开户行编号

                branch_flag = dto.branch_flag,

                time_stamp = dto.time_stamp,

                confirm_man = operId,

                work_date = DateTime.Now,

                approve_flag = ApproveFlag.Approved,
                pay_date=dto.pay_date,

            };
            return mst;
        }

        protected override void DealApproveReturnMasterDTO(AOMasterDTO mstDTO, t_fm_cash_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;

            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;

            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
            mstDTO.pay_date = master.pay_date;

        }

        public bool IsBranchHeader(string currentBranchNo)
        {
            // True when the branch exists with trade_type "1". Unknown branch numbers give false.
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

        public GrantBranch GetGrantBranchForSheet(string operId, string loginBranchNo, bool isAreaOper, string branchAreaNo)
        {
            GrantBranch gb = new GrantBranch();
            string[] tradeTypeArr = new string[]{"5"};//不进行网点管权的网点类型  5:柜组
            // The query stays deferred, and the Where clauses below compose onto it. It runs only
            // at the ToList call.
            var branchList = Repository.t_bd_branch_info.Where(t => !tradeTypeArr.Contains(t.trade_type));           
            // Operator "1001" gets IsAllBranch, and its list is every branch except trade type
            // "5".
            if (operId == "1001")//admin 管理所有网点
            {
                gb.IsAllBranch = true;
            }
            else
            {
                gb.IsAllBranch = false;
                if (isAreaOper && !string.IsNullOrEmpty(branchAreaNo))
                {
                    //网点管理员，按管理区域参照网点    2013-5-21 修改为管理区域可能不只当前网点
                    if (loginBranchNo == "0000")
                    {
                        // Prefix match on the class number: area "01" selects class numbers "01",
                        // "0102" and so on. The area number is trimmed first, but stored class
                        // numbers are not.
                        branchList = branchList.Where(t => t.branch_clsno.StartsWith(branchAreaNo.Trim()));
                    }
                    else
                    {
                        // Area operators logged in anywhere other than "0000" are limited to their
                        // login branch, the same as non-area operators.
                        branchList = branchList.Where(t => t.branch_no == loginBranchNo);
                    }
                }
                else//非网点管理员，只能参照自己的网点
                {
                    branchList = branchList.Where(t => t.branch_no == loginBranchNo);
                }
            }

            gb.GrantBranchList = branchList.ToList();
            return gb;
        }
        
    }
}
