/*
 * Approves and stops adjustment-request sheets, and converts auto-processed combined items into
 * their components. ApproveSheet builds entities from the DTOs with CreateApproveMaster, validates
 * them and may force the area and other approvals for the operator's branch. Inside one database
 * transaction it then runs BeforeApprove (which drops zero-quantity lines and saves), writes only
 * the listed master columns, saves, runs AfterApprove and commits. GetMasterApproveProperties
 * branches on the same TransApprArea/TransApprHQ test as CreateApproveMaster, so the columns
 * written match the fields that were set. The stop path pairs CreateStopMaster with
 * GetMasterStopProperties and DealStopReturnMasterDTO, and failures come back as a null or false
 * result with the reason in err.
 */
using Quartz.Util;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.DCM;
using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 调整申请业务
    /// </summary>
    public partial class APAppService : BaseFSBusinessAppService<APMasterDTO, APDetailDTO, APOrderDTO, APItemDTO, BaseBarcodeQtyDTO,
        t_im_sheet_master, t_im_sheet_detail>
    {
        #region 自动加工组合商品出库
        /// <summary>
        /// 自动加工组合商品出库（调用存储过程）
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="msg"></param>
        /// <returns></returns>
        private bool AutoProcessToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string msg)
        {
            //获取商品编号集合
            var itemNos = details.Select(e => e.item_no).ToList();
            // Picks the sheet's items whose combine_sta is "P"; the Contains on the in-memory list
            // becomes a SQL IN over the detail item numbers.
            var itemNos_qry = Repository.t_bd_item_info.Where(i => i.combine_sta == "P" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            var autoItemNos = itemNos_qry.ToList();
            // The stored procedure runs only when at least one detail item is such a combined
            // item.
            if (autoItemNos != null && autoItemNos.Count > 0)
            {
                // Joins the item numbers for the message, e.g. ["A1","B2"] becomes "A1,B2".
                string itemnoStr = string.Join(",", autoItemNos.ToArray());
                msg = string.Format("商品【{0}】是自动加工商品，将被转换成成分商品出库!", itemnoStr);

                #region 自动加工处理
                //调用存储过程处理
                var paras = new SqlParameter[] {
                        new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                        new SqlParameter("@tempsheet_no", SqlDbType.VarChar, 20)
                    };
                // The sheet number is trimmed because the parameter is declared as VarChar of
                // length 20.
                paras[0].Value = master.sheet_no.Trim();
                paras[1].Value = string.Empty;
                // The conversion into component items is done entirely by the stored procedure,
                // keyed by the sheet number.
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_dm_autoprocess_combitem @sheet_no,@tempsheet_no", paras);
                #endregion
                // Both paths return true; msg is set only when combined items were found.
                return true;
            }
            return true;
        }

        #endregion

        #region 确认单据

        /// <summary>
        /// 审核单据
        /// </summary>
        /// <param name="mstDTO">单据DTO主对象</param>
        /// <param name="detDTOs">单据DTO明细对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="operName">操作员名称</param>
        /// <param name="branchNo">操作员分店</param>
        /// <param name="err">错误提示</param>
        /// <param name="focus">焦点信息源，如果为null案例不进行该操作</param>
        /// <returns>成功返回审核后的DTO主对象</returns>
        public override APMasterDTO ApproveSheet(APMasterDTO mstDTO, List<APDetailDTO> detDTOs,
           string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These argument checks sit outside the try block, so their exceptions reach the
            // caller instead of being turned into err.
            if (mstDTO == null)
            {
                throw new ArgumentNullException("mstDTO");
            }
            if (detDTOs == null)
            {
                throw new ArgumentNullException("detDTOs");
            }
            if (string.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (string.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            try
            {
                #region 数据组装
                var master = this.CreateApproveMaster(mstDTO, operId, branchNo);
                // One detail entity per DTO, in the same order as detDTOs.
                var details = detDTOs.Select(e => this.CreateApproveDetail(e, operId, branchNo)).ToList();
                #endregion

                #region 验证
                //验证是否可以审核
                if (!this.Validator.ValidateBeforeApprove(master, details, ref err, focus))
                {
                    // The validator fills err; nothing has been written yet at this point.
                    return null;
                }
                // Matches the first branch whose first four characters equal branchNo; if none
                // matches, First throws and the outer catch puts its message into err.
                var branch_info = Repository.t_bd_branch_info
                    .Where(e => e.branch_no.Substring(0, 4) == branchNo)
                    .First();
                // For a branch whose header is not "0000", both secondary approvals are marked
                // done now, whatever CreateApproveMaster set from the transfer settings.
                if (branch_info.branch_header != "0000")
                {
                    master.other_appr_flag = "1";
                    master.area_appr_flag = "1";
                    master.other_appr_date = DateTime.Now;
                    master.area_appr_date = DateTime.Now;
                }
                #endregion
                #region 存储到数据库
                // The transaction spans the saves in BeforeApprove, the master update and
                // AfterApprove, so a failure in any of them leaves none committed.
                using (var trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //验证是否可以审核之前的操作
                        if (!this.BeforeApprove(master, details, operId, branchNo, ref err))
                        {
                            // Returning here leaves the transaction uncommitted when the using
                            // block disposes it.
                            return null;
                        }
                        //更新单据
                        var structExp = this.GetMasterApproveProperties();
                        // Adds the date columns so that the dates set at the branch check are
                        // written even when the transfer-approval list holds only the flags.
                        if (branch_info.branch_header != "0000")
                        {
                            structExp.Add(e => e.area_appr_flag);
                            structExp.Add(e => e.area_appr_date);
                            structExp.Add(e => e.other_appr_date);
                        }
                        // Only the properties in structExp are sent for the master.
                        Repository.UpdateProperties(master, structExp);
                        Repository.Save();
                        //验证是否可以审核之后的操作
                        if (!this.AfterApprove(master, details, operId, branchNo, ref err))
                        {
                            // A false AfterApprove also exits without Commit, discarding the
                            // earlier saves.
                            return null;
                        }
                        trans.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)
                    {
                        // A concurrency conflict from Entity Framework during the save becomes a
                        // message asking the user to reopen the sheet.
                        trans.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        trans.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
                #endregion
                // On success the caller's DTO object itself is updated and returned.
                this.DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException ex)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        #region 创建与处理确认返回的数据
        /// <summary>
        /// 创建审核后的数据
        /// </summary>
        /// <param name="dto">单据DTO主对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">操作员分店</param>
        /// <returns>成功返回FS主数据对象实体</returns>
        protected override t_im_sheet_master CreateApproveMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // Returns null for a null DTO; ApproveSheet has already rejected that case.
            if (dto == null)
                return null;
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            // time_stamp is carried over from the DTO as loaded by the client.
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            // With neither area nor HQ transfer approval enabled, the operator completes both
            // secondary approvals at once; otherwise both stay pending at "0" with no date or
            // approver.
            if (!TransApprArea && !TransApprHQ)
            {
                master.other_appr_flag = "1";
                master.other_appr_date = DateTime.Now;
                master.other_appr_man = operId;
                master.area_appr_flag = "1";
                master.area_appr_date = DateTime.Now;
                master.area_appr_man = operId;
            }
            else {
                master.other_appr_flag = "0";
                master.area_appr_flag = "0";
            }
            
            return master;
        }

        #endregion

        #region 审核时使用的相关方法
        #region GetXXXProperties 方法
        /// <summary>
        /// 获取审核时的主单据实体需要更改的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterApproveProperties()
        {
            var structExp = new List<Expression<Func<t_im_sheet_master, object>>>();
            structExp.Add(e => e.approve_flag);
            structExp.Add(e => e.confirm_man);
            structExp.Add(e => e.work_date);
            // The same condition as CreateApproveMaster with its terms in swapped order; the
            // pending branch writes only the two flags because no dates or approvers were set.
            if (!TransApprHQ && !TransApprArea)
            {
                structExp.Add(e => e.other_appr_flag);
                structExp.Add(e => e.other_appr_date);
                structExp.Add(e => e.other_appr_man);
                structExp.Add(e => e.area_appr_date);
                structExp.Add(e => e.area_appr_flag);
                structExp.Add(e => e.area_appr_man);
            }
            else {
                structExp.Add(e => e.other_appr_flag);
                structExp.Add(e => e.area_appr_flag);
            }
            return structExp;
        }
        #endregion

        #region Before,After方法

        /// <summary>
        /// 审核单据之前作出的额外操作
        /// </summary>
        /// <param name="master">主数据对象实体</param>
        /// <param name="details">明细数据对象实体集合</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">操作分店</param>
        /// <param name="err">错误提示</param>
        /// <returns>成功返回true</returns>
        protected override bool BeforeApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                #region 商品数量为0的商品删除处理
                // Lines with real_qty of 0 are removed before approval; e.g. from three lines with
                // one at 0, two remain and the zero line is passed along as removed.
                var tmpList_1 = details.Where(x => x.real_qty == 0m).ToList();
                if (tmpList_1 != null && tmpList_1.Count > 0)
                {
                    foreach (var item in tmpList_1)
                    {
                        // This changes the list ApproveSheet passed in, so the base checks and
                        // AfterApprove see only the remaining lines.
                        details.Remove(item);
                    }
                    // If every line had zero quantity, the sheet cannot be approved.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // SheetValidator and SaveUpdate receive the remaining lines and the removed
                    // ones, so the stored sheet is saved inside the approval transaction before
                    // approval goes on.
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, tmpList_1, ref err))
                    {
                        return false;
                    }

                    if (!this.SaveUpdate(master, details, null, tmpList_1, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }

                #endregion
                // Base checks run on the reduced list; when there are no zero lines, control comes
                // straight here.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // An exception becomes false with its message, which makes ApproveSheet return
                // null without committing.
                err = ex.Message;
                return false;
            }
        }

        /// <summary>
        /// 审核单据之后作出的额外操作
        /// </summary>
        /// <param name="master">主数据对象实体</param>
        /// <param name="details">明细数据对象实体集合</param>
        /// <param name="operId">操作员</param>
        /// <param name="branchNo">操作分店</param>
        /// <param name="err">错误提示</param>
        /// <returns>成功返回true</returns>
        protected override bool AfterApprove(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // No extra work beyond the base class.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion
        #endregion
        #endregion

        #region 作废单据
        /// <summary>
        /// 创建作废后的数据
        /// </summary>
        /// <param name="dto">单据DTO主对象</param>
        /// <param name="operId">操作员工号</param>
        /// <param name="branchNo">操作员分店</param>
        /// <returns>成功返回FS主数据对象实体</returns>
        protected override t_im_sheet_master CreateStopMaster(APMasterDTO dto, string operId, string branchNo)
        {
            // Unlike the approve master, this one sets neither d_branch_no nor the confirm or
            // approval fields.
            if (dto == null)
                return null;
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            // Only order_status is written, as GetMasterStopProperties lists just that column.
            master.order_status = OrderStatus.Stop;
            return master;
        }

        /// <summary>
        /// 获取作废时的主单据实体需要更改的属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterStopProperties()
        {
            var structExp = new List<Expression<Func<t_im_sheet_master, object>>>();
            structExp.Add(e => e.order_status);
            return structExp;
        }

        /// <summary>
        /// 处理终止返回DTO主对象
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="master"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        protected override void DealStopReturnMasterDTO(APMasterDTO mstDTO,
            t_im_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            // time_stamp is taken from the entity after the stop, so the client holds the latest
            // value for later saves.
            mstDTO.isStop = true;
            mstDTO.modify_id = operId;
            mstDTO.modify_name = operName;
            mstDTO.time_stamp = master.time_stamp;
        }
        #endregion

        #region 通过区域调价申请单

        /// <summary>
        /// Builds an approved master that keeps the area and other approval values supplied in the
        /// DTO instead of deriving them; Trim throws NullReferenceException if either approver name
        /// is null.
        /// </summary>
        protected t_im_sheet_master CreateAgreeOrDisagreeApproveMaster(APMasterDTO dto, string operId, string branchNo)
        {
            if (dto == null)
                return null;
            var master = new t_im_sheet_master();
            master.sheet_no = dto.sheet_no;
            master.branch_no = dto.branch_no;
            master.d_branch_no = dto.d_branch_no;
            master.supcust_no = dto.sup_no;
            master.order_man = dto.order_man;
            master.time_stamp = dto.time_stamp;
            master.confirm_man = operId;
            master.work_date = DateTime.Now;
            master.approve_flag = ApproveFlag.Approved;
            master.other_appr_flag = dto.other_appr_flag;
            master.other_appr_date = dto.other_appr_date;
            master.other_appr_man = dto.other_appr_man.Trim();
            master.area_appr_date = dto.area_appr_date;
            master.area_appr_flag = dto.area_appr_flag;
            master.area_appr_man = dto.area_appr_man.Trim();

            return master;
        }
        #endregion
    }

}
