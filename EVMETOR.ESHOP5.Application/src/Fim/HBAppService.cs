/*
 * Runs the charge sheets with trans_no "HB", stored in t_fm_charge_master and t_fm_charge_detail,
 * through the shared sheet workflow of BaseSheetAppService, checked by HBValidator. The overrides
 * turn DTOs into master and detail entities for new, update and approve, and copy server-set
 * values back into the returned master DTO. Before new and update saves, sheet_amt is recomputed
 * as the sum of detail sub_amt. Before approval, the stored procedure pr_get_sheet_status must not
 * report a failed or unfinished approval. Branch lookups are passed straight to CommonAppService.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System.Data.Entity;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Fim
{
    #region HBAppService

    public class HBAppService : BaseSheetAppService<HBMasterDTO, HBDetailDTO, HBOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        #region private
        /// <summary>
        /// Created in the constructor and used only by CreateNewMaster to draw an "HB" sheet
        /// number.
        /// </summary>
        private ISheetNoService _sheetNoSrv;
        #endregion

        #region 门店
        /// <summary>
        /// 可选门店：同公共门店查询
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo, string clsNo,
            string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, ref int total,
            string currentOperId, string chainStoreType = "0")
        {
            // A new CommonAppService is created for each call; total is passed on as out, so the
            // caller's value is overwritten with the count it returns.
            return new Common.CommonAppService().QueryBranches(loginBranchNo, loginTradeType, isArea, areaNo, clsNo,
                contrainTradeTypes, filterTradeTypes, query, pageIndex, pageSize, out total, currentOperId, chainStoreType);
        }

        /// <summary>
        /// 按编号查门店：同公共门店查询
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo,
            string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // Forwards every argument unchanged; the result is whatever the common branch query
            // returns.
            return new Common.CommonAppService().QueryBranchById(id, loginTradeType, tradeType, filterTradeType, clsNo,
                branchNo, isArea, areaNo, currentOperId, chainStoreType);
        }
        #endregion

        #region ctor
        /// <summary>
        /// HBValidator is handed to the base class, which owns the validation step.
        /// </summary>
        public HBAppService()
            : base(new HBValidator())
        {
            this._sheetNoSrv = new SheetNoService();
        }
        #endregion

        #region override
        protected override HBMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            HBMasterDTO mstDTO = new HBMasterDTO();
            return mstDTO;
        }
        /// <summary>
        /// Each row from pr_get_sheet_status is checked in turn. err "-1" fails with a message
        /// naming the sheet, audit_status 2 means rejected, and 3 or 4 mean still in progress.
        /// Statuses 0, 1 or any other value let the loop go on.
        /// </summary>
        protected override bool BeforeApprove(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo, ref string err)
        {
            // The 2-character sheet_id and 20-character sheet_no sizes bound what is sent to the
            // procedure.
            SqlParameter[] parameters = { new SqlParameter("@sheet_id",System.Data.SqlDbType.VarChar,2),
                                          new SqlParameter("@sheet_no", System.Data.SqlDbType.VarChar,20)
                                        };
            // The sheet type is the first two characters of the sheet number, so sheet numbers
            // such as "HB..." give "HB"; sheet_no needs at least two characters.
            parameters[0].Value = master.sheet_no.Substring(0, 2);
            parameters[1].Value = master.sheet_no;

            List<AuditTabResult> result = Repository.Database.SqlQuery<AuditTabResult>("exec pr_get_sheet_status @sheet_id,@sheet_no", parameters).ToList();

            string iErr = "";
            string audit_status = "";

            foreach (AuditTabResult o in result)
            {
                iErr = o.err.ToString();
                string approveFlag = o.approve_flag.ToString();
                audit_status = o.audit_status.ToString();


                if (iErr == "-1")
                {
                    err = "获取审批状态异常，未找到【" + master.sheet_no + "】相关审批判断信息！";
                    return false;
                }
                // Statuses 0 and 1 do not block approval, so checking moves to the next row.
                if ((audit_status == "0") || (audit_status == "1"))
                    continue;

                else if (audit_status == "2")
                {
                    err = "审批不通过，不能进行审核！";
                    return false;
                }
                else if (audit_status == "3")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }
                else if (audit_status == "4")
                {
                    err = "审批还没完成，不能进行审核！";
                    return false;
                }

            }
            // Reached when no row blocked approval, including when the procedure returns no rows.
            return true;



        }

        /// <summary>
        /// Returns exactly one footer row labelled "合计". sub_amt is the sum of the details with
        /// null counted as 0; for example, 10, null and 5.5 give 15.5.
        /// </summary>
        public override List<HBDetailDTO> GetFooterDTO(List<HBDetailDTO> details)
        {
            List<HBDetailDTO> dtos = new List<HBDetailDTO>();
            if (details != null && details.Count > 0)
            {
                decimal sum_sub_amt = 0;
                foreach (HBDetailDTO d in details)
                {
                    sum_sub_amt += d.sub_amt.GetValueOrDefault(0);
                }
                HBDetailDTO m = new HBDetailDTO();
                m.charge_no = "合计";
                m.sub_amt = sum_sub_amt;
                dtos.Add(m);
            }
            // True only when details is null or empty; the footer row is then returned with
            // sub_amt left null.
            if (dtos.Count == 0)
            {
                HBDetailDTO m = new HBDetailDTO();
                m.charge_no = "合计";
                dtos.Add(m);
            }
            return dtos;
        }
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            // The base hook runs first, then sheet_amt is overwritten with the detail total.
            base.BeforeNewSave(master, details, operId, branchNo);

            // Null sub_amt values count as 0, so the total is never null; with no details it is 0.
            decimal? sheetAmt = 0;
            foreach (t_fm_charge_detail detail in details)
            {
                sheetAmt += (detail.sub_amt.GetValueOrDefault(0));
            }
            master.sheet_amt = sheetAmt;

        }
        /// <summary>
        /// A null DTO gives a null master. Otherwise the login branch fills branch_no, branch_flag
        /// and create_branch, and both oper_date and create_date take the current server time.
        /// </summary>
        protected override t_fm_charge_master CreateNewMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_fm_charge_master master = new t_fm_charge_master();
            master.branch_no = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.inout_flag = dto.inout_flag;
            master.is_internal = "0";//是否业务内发生的费用,0:否，1：是 
            master.approve_flag = ApproveFlag.NotApproved;
            master.oper_date = DateTime.Now;
            master.oper_id = operId;
            master.pay_date = dto.pay_date;

            master.com_flag = "0";//默认为总公司录入方式
            master.time_stamp = dto.time_stamp;

            // The sheet number is drawn from the "HB" sequence of the login branch, and trans_no
            // is set to the same prefix.
            master.sheet_no = _sheetNoSrv.GetSheetNo("HB", branchNo);
            master.trans_no = "HB";
            master.branch_flag = branchNo;
            master.create_date = DateTime.Now;
            master.create_branch = branchNo;
            master.create_operid = operId;
            return master;
        }
        /// <summary>
        /// Copies back values the client did not send, such as the generated sheet number, together
        /// with amount, print count and supplier.
        /// </summary>
        protected override void DealNewReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            mstDTO.sup_no = master.supcust_no;

        }
        /// <summary>
        /// 修改保存后的返回对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }
        /// <summary>
        /// Rebuilds the master from the DTO without loading the stored row. oper_date and
        /// time_stamp come from the client, branch fields come from the login branch, and
        /// approve_flag is set back to not approved.
        /// </summary>
        protected override t_fm_charge_master CreateUpdateMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = branchNo;
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            master.oper_date = dto.oper_date;
            master.oper_id = operId;
            master.time_stamp = dto.time_stamp;
            master.approve_flag = ApproveFlag.NotApproved;
            return master;
        }
        /// <summary>
        /// sheet_no comes from the parameter, not the DTO, so every detail is tied to the master
        /// being saved.
        /// </summary>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, HBDetailDTO dto)
        {
            t_fm_charge_detail detail = new t_fm_charge_detail()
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

        /// <summary>
        /// For existing detail rows, only sub_amt and remark are listed as updated properties; a
        /// charge_no change on an existing row is not among them.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>> GetDetailUpdateProperties()
        {
            return new List<System.Linq.Expressions.Expression<Func<t_fm_charge_detail, object>>>()
            {
                 e=>e.sub_amt,
                 e=>e.remark,
            };
        }
        /// <summary>
        /// The total is taken over the full details list after the base hook, not only the added or
        /// updated rows.
        /// </summary>
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
            decimal? sheetAmt = 0;
            foreach (t_fm_charge_detail detail in details)
            {
                sheetAmt += detail.sub_amt.GetValueOrDefault(0);
            }
            master.sheet_amt = sheetAmt;
        }

        /// <summary>
        /// A null DTO gives a null master. Branch fields come from the DTO, not the login branch;
        /// the login operator becomes confirm_man, and work_date is the approval time.
        /// </summary>
        protected override t_fm_charge_master CreateApproveMaster(HBMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
            {
                return null;
            }
            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            return master;
        }
        /// <summary>
        /// Sets isApproved so the client sees the approved state without reloading the sheet.
        /// </summary>
        protected override void DealApproveReturnMasterDTO(HBMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }
        #endregion
    }
    #endregion

    #region DTO
    /// <summary>
    /// sup_no maps to supcust_no on the master entity in the create, update and approve methods
    /// above.
    /// </summary>
    public class HBMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { set; get; }
        public string approve_flag { set; get; }
        public int? inout_flag { set; get; }
        public string sup_no { set; get; }
        public string sup_name { set; get; }
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string confirm_man { set; get; }
        public string confirm_manName { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { set; get; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { set; get; }
        public string audit_status { set; get; }
    }
    public class HBDetailDTO : BaseSheetDetailDTO
    {
        public string charge_no { set; get; }
        public string charge_name { set; get; }
        public decimal? sub_amt { set; get; }
        public string remark { set; get; }
    }

    #endregion

    #region 返回dto
    /// <summary>
    /// Listing row type given to the base service as its third type argument; the amount and date
    /// use the same custom JSON converters as the master DTO dates.
    /// </summary>
    public class HBOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }

    }
    #endregion
}
