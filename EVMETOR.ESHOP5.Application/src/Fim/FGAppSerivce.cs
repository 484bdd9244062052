/*
 * Handles sheets that are stored as t_fm_charge_master rows with t_fm_charge_detail rows, by
 * overriding the hooks of BaseSheetAppService that the base class calls. For a new sheet, it turns
 * a DTO into a master with a freshly drawn "FG" sheet number, stores the sum of the detail amounts
 * as sheet_amt, and copies the generated values back into the DTO returned to the client. Updates
 * build a partial master that drops back to not approved and recompute the same total. Approval
 * builds a master that carries only keys, the approver and the approval time. The one piece of
 * shared state is the sheet-number service created in the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Fim.Implement;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 其他支出应用服务类
    /// </summary>
    public partial class FGAppSerivce : BaseSheetAppService<FGMasterDTO, FGDetailDTO, FGOrderDTO, t_fm_charge_master, t_fm_charge_detail>
    {
        /// <summary>
        /// Created once per service instance. CreateNewMaster is its only user here, drawing one
        /// "FG" number for the session branch each time it runs.
        /// </summary>
        private ISheetNoService _sheetNoSrv;

        /// <summary>
        /// 构造函数
        /// </summary>
        public FGAppSerivce()
            : base(new FGValidator())
        {
            this._sheetNoSrv = new SheetNoService();
        }

        /// <summary>
        /// 获取主表DTO
        /// </summary>
        /// <param name="master"></param>
        /// <returns></returns>
        protected override FGMasterDTO GetMasterDTO(t_fm_charge_master master)
        {
            return new FGMasterDTO();
        }

        /// <summary>
        /// 获取底表DTO列表
        /// </summary>
        /// <param name="details"></param>
        /// <returns></returns>
        public override List<FGDetailDTO> GetFooterDTO(List<FGDetailDTO> details)
        {
            // Always returns exactly one footer row. With details, the row holds the total of
            // sub_amt. With a null or empty list, it carries only the label, so the grid still
            // shows a total line.
            var footerDTOs = new List<FGDetailDTO>();

            if (details != null && details.Count > 0)
            {
                var totalAmount = 0.0M;

                foreach (FGDetailDTO dto in details)
                {
                    // A null sub_amt counts as 0. For example, amounts 10.5, null and 4 give a
                    // total of 14.5.
                    totalAmount = totalAmount + dto.sub_amt.GetValueOrDefault(0);
                }

                FGDetailDTO footerDTO = new FGDetailDTO();
                footerDTO.charge_no = "合计";
                footerDTO.sub_amt = totalAmount;
                footerDTOs.Add(footerDTO);
            }

            // This is reached only when details was null or empty, because the branch above always
            // adds a row otherwise. sub_amt stays unset here rather than 0.
            if (footerDTOs.Count == 0)
            {
                FGDetailDTO footerDTO = new FGDetailDTO();
                footerDTO.charge_no = "合计";
                footerDTOs.Add(footerDTO);
            }

            return footerDTOs;
        }

        /// <summary>
        /// 在新增保存前做些特殊处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeNewSave(t_fm_charge_master master, List<t_fm_charge_detail> details, string operId, string branchNo)
        {
            // The base hook runs first, so the sum computed below is the last value this method
            // writes to sheet_amt.
            base.BeforeNewSave(master, details, operId, branchNo);

            // The variable is nullable but starts at 0 and only has non-null values added to it.
            // So sheet_amt is never null, and an empty detail list stores 0.
            decimal? total_sub_amt = 0.0M;

            foreach (var detail in details)
            {
                total_sub_amt = total_sub_amt + detail.sub_amt.GetValueOrDefault(0);
            }

            master.sheet_amt = total_sub_amt;
        }

        /// <summary>
        /// 从DTO创建一个新的主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_charge_master CreateNewMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            // A null DTO returns null before any sheet number is drawn.
            if (dto == null)
                return null;

            t_fm_charge_master master = new t_fm_charge_master();
            master.branch_no = dto.branch_no;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.inout_flag = dto.inout_flag;
            // A new sheet always starts as non-internal, with com_flag "0" and not approved,
            // whatever the DTO holds.
            master.is_internal = "0";
            master.approve_flag = ApproveFlag.NotApproved;
            // oper_date and create_date each read the clock separately, so they can differ by a
            // few ticks.
            master.oper_date = DateTime.Now;
            // oper_id is the session operator passed in, while create_operid below comes from
            // dto.oper_id. The two are not required to match.
            master.oper_id = operId;
            master.pay_date = dto.pay_date;
            master.com_flag = "0";
            master.time_stamp = dto.time_stamp;
            // A number is drawn on every call, before anything is saved. This is the number that
            // DealNewReturnMasterDTO sends back to the client.
            master.sheet_no = this._sheetNoSrv.GetSheetNo("FG", branchNo);
            master.trans_no = "FG";
            master.branch_flag = branchNo;
            master.create_date = DateTime.Now;
            master.create_branch = branchNo;
            master.create_operid = dto.oper_id;

            return master;
        }

        /// <summary>
        /// 处理新增情况下需要返回给客户端的主表DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealNewReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            // Sends back the server-assigned values. sheet_no was drawn in CreateNewMaster, and
            // sheet_amt was set on the master by BeforeNewSave.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
            // Only the new-sheet response maps supcust_no back to sup_no. The update response
            // leaves it as the client sent it.
            mstDTO.sup_no = master.supcust_no;
        }

        /// <summary>
        /// 处理更新情况下需要返回给客户端的主表DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealUpdateReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            // These are the same fields as in the new-sheet response, without sup_no.
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// 从DTO创建一个要更新的主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_charge_master CreateUpdateMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            // Builds a partial entity from the form's editable fields. The create_* columns,
            // is_internal and com_flag are not set here.
            t_fm_charge_master master = new t_fm_charge_master();

            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            // branch_flag comes from the session branch, while branch_no comes from the DTO.
            master.branch_flag = branchNo;
            master.memo = dto.memo;
            master.supcust_no = dto.sup_no;
            master.pay_date = dto.pay_date;
            master.inout_flag = dto.inout_flag;
            // Operator and operation date are taken from the DTO, not from the operId argument,
            // which this method does not use.
            master.oper_date = dto.oper_date;
            master.oper_id = dto.oper_id;
            master.time_stamp = dto.time_stamp;
            // Every update puts the sheet back into the not-approved state.
            master.approve_flag = ApproveFlag.NotApproved;

            return master;
        }

        /// <summary>
        /// 从DTO创建一个新的底表对象
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <param name="dto"></param>
        /// <returns></returns>
        protected override t_fm_charge_detail CreateDetail(string sheetNo, FGDetailDTO dto)
        {
            // The sheetNo argument, not a field of the DTO, ties each detail row to its master.
            var detail = new t_fm_charge_detail()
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
        /// 在更新保存前做些特殊处理
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="addedDetails"></param>
        /// <param name="deletedDetails"></param>
        /// <param name="updatedDetails"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        protected override void BeforeUpdateSave(t_fm_charge_master master, List<t_fm_charge_detail> details, List<t_fm_charge_detail> addedDetails, List<t_fm_charge_detail> deletedDetails, List<t_fm_charge_detail> updatedDetails, string operId, string branchNo)
        {
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            // Only the full details list is summed. The added, deleted and updated lists do not
            // change the total. For example, details with amounts 5 and 7 store 12, and a detail
            // with a null amount adds 0.
            decimal? total_sub_amt = 0.0M;

            foreach (var detail in details)
            {
                total_sub_amt = total_sub_amt + detail.sub_amt.GetValueOrDefault(0);
            }

            master.sheet_amt = total_sub_amt;
        }

        /// <summary>
        /// 从DTO创建一个审核完毕的主表对象
        /// </summary>
        /// <param name="dto"></param>
        /// <param name="operId"></param>
        /// <param name="branchNo"></param>
        /// <returns></returns>
        protected override t_fm_charge_master CreateApproveMaster(FGMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;

            // The approval entity carries the keys and time_stamp from the DTO plus the approver
            // and the approval time. approve_flag is set to Approved.
            t_fm_charge_master master = new t_fm_charge_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            // Unlike CreateUpdateMaster, branch_flag here comes from the DTO rather than the
            // session branch.
            master.branch_flag = dto.branch_flag;
            master.supcust_no = dto.sup_no;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;

            return master;
        }

        /// <summary>
        /// 处理审核完毕情况下需要返回给客户端的主表DTO
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealApproveReturnMasterDTO(FGMasterDTO mstDTO, t_fm_charge_master master, string operId, string operName, string branchNo, string branchName)
        {
            // isApproved is set to true without checking the master. time_stamp is echoed from the
            // entity so the client holds the latest value.
            mstDTO.work_date = master.work_date;
            mstDTO.confirm_man = operId;
            mstDTO.confirm_manName = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.isApproved = true;
        }

    }
}
