/*
 * Saves and approves sheets for the POS variant of the sheet service. SaveSheet treats a DTO
 * without a sheet number as a new sheet and any other as an update. It turns the DTOs into entity
 * models, then runs the pre-save step, validation, save and post-save step inside one database
 * transaction. ApproveSheet reads the stored detail rows, validates them, then writes the approval
 * fields of the master and runs the pre- and post-approve steps inside a transaction. Both methods
 * report failure by returning null with a message in err, and throw only for bad arguments.
 * CompletePriceInfoForPos fills one detail DTO's price fields from the base-class lookups.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.Entity.Core;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Wsm;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    //ex:EVMETOR.ESHOP5.Application.Wsm.SOAppService
    public partial class SOAppServiceForPos : SOAppService
    {
        /// <summary>
        /// One validator instance per service object, used for new-save, update-save and approve
        /// validation.
        /// </summary>
        private SOValidatorForPos _sheetVal = new SOValidatorForPos();
        #region 保存调拨出库单

        /// <summary>
        /// 保存调拨出库单
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override SOMasterDTO SaveSheet(SOMasterDTO mstDTO, List<SODetailDTO> detDTOs,
            List<SODetailDTO> addedDetDTOs, List<SODetailDTO> deletedDetDTOs, List<SODetailDTO> updatedDetDTOs,
            string operId, string operName, string branchNo, string branchName, ref string err,
            FocusHelper focus = null)
        {
            // These argument checks come before the try block, so they reach the caller as
            // exceptions instead of being turned into an err message.
            if (mstDTO == null)
            {
                throw new ArgumentNullException("mstDTO");
            }
            if (detDTOs == null)
            {
                throw new ArgumentNullException("detDTOs");
            }
            if (String.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (String.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            try
            {
                //没有单号表示新增，无论客户端是什么开关量
                if (String.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    //创建事务model
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    //创建事务列表model
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    // On the new path, validation runs inside the transaction and after
                    // BeforeNewSave, so it sees the master and details after that pre-processing.
                    using (var trans = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //保存前处理
                            BeforeNewSave(master, details, operId, branchNo);
                            //保存前校验
                            if (!_sheetVal.ValidateBeforeNewSave(master, details, ref err, focus))
                            {
                                // Returning here skips Commit, so nothing done in the transaction
                                // is committed when the using block disposes it.
                                return null;
                            }
                            //保存事务单据
                            if (!SaveNew(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            //保存后处理
                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            // Commit happens only after validation, SaveNew and AfterNewSave have
                            // all returned true.
                            trans.Commit();
                        }
                        catch (Exception error)
                        {
                            // Any exception rolls back the whole save and is rethrown to the outer
                            // catches, which turn it into err and return null.
                            trans.Rollback();
                            throw error;
                        }
                    }
                    //构造返回mstDTO
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else //有单号表示修改，无论客户端是什么开关量
                {
                    //创建事务model
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    //创建事务列表model
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    // A null change list stays null rather than becoming an empty list, so the
                    // validator and the save steps receive null when the caller sent no changes of
                    // that kind.
                    var addedDetails = addedDetDTOs == null ? null : addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    var deletedDetails = deletedDetDTOs == null ? null : deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    var updatedDetails = updatedDetDTOs == null ? null : updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    //保存前校验
                    if (!_sheetVal.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                    {
                        return null;
                    }
                    // On the update path, validation has already run before this point, so a
                    // failed validation returns without ever opening a transaction.
                    using (var trans = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //保存前处理，判断是否有效的修改后保存或二次修改后保存
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
                            //保存事务单据
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            //保存后处理，重置状态前一次行数量为当前行数量
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            trans.Commit();
                        }
                        catch (Exception error)
                        {
                            trans.Rollback();
                            throw error;
                        }
                    }
                    //构造返回mstDTO
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                // The caller's own DTO object is returned after the matching Deal…ReturnMasterDTO
                // call has been given it; null means failure, with the reason in err.
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception error)
            {
                err = error.Message;
                return null;
            }
        }
        #endregion

        #region 完善商品价格信息
        /// <summary>
        /// 完善商品价格信息
        /// </summary>
        /// <param name="item"></param>
        /// <param name="stockNo"></param>
        /// <param name="supplyNo"></param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public void CompletePriceInfoForPos(SODetailDTO item, string stockNo, string supplyNo)
        {
            //调用基类的方法获取基准价
            var resultBP = GetBasePrice(stockNo, supplyNo, new List<string> { item.item_no });
            //调用基类的方法获取零售价
            var resultSP = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            //调用基类的方法获取成本价
            var resultCP = GetAvgCost(new List<string> { item.item_no }, stockNo);
            //页面的基准价列和零售价中个放置基准价
            if (resultBP.Any())
            {
                // The looked-up base price is copied into the base, valid and orgi price fields;
                // if the lookup finds nothing, all three keep their previous values.
                item.base_price = resultBP.First().price;
                item.valid_price = resultBP.First().price;
                item.orgi_price = resultBP.First().price;
            }
            //把调用基类的方法获取的零售价放置到页面的零售价列
            if (resultSP.Any())
            {
                // Only the first result of each lookup is used, because each lookup is asked about
                // this single item only.
                item.sale_price = resultSP.First().price;
            }
            // 把调用基类的方法获取的成本价放置到页面的成本价列
            if (resultCP.Any())
            {
                item.cost_price = resultCP.First().price;
                // The ?? applies to the whole product, so a null quantity or price gives a cost
                // amount of 0. For example, price 2.5 × qty 4 gives 10, and a null qty gives 0.
                item.cost_amt = resultCP.First().price * item.real_qty ?? 0;
            }
        }
        #endregion

        #region 完善商品的其他信息（含税,规格商品大包装数量）

        #endregion
        #region 创建审核单主表Model
        #endregion
        #region 创建详单列表Model

        /// <summary>
        /// 创建详单列表Model
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>

        public List<t_wm_sheet_detail> CreateDetailForPos(string sheetNo)
        {
            List<t_wm_sheet_detail> Models = new List<t_wm_sheet_detail>();
            // Reads the detail rows already stored for the sheet rather than building them from
            // DTOs. ToList runs the query at once, and a sheet with no rows yields an empty list.
            Models = Repository.t_wm_sheet_detail.Where(c => c.sheet_no == sheetNo).ToList();
            return Models;
        }

        #endregion
        #region 审核
        /// <summary>
        /// 审核
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="err"></param>
        /// <param name="focus"></param>
        /// <returns></returns>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public virtual SOMasterDTO ApproveSheet(SOMasterDTO mstDTO, string operId, string operName, string branchNo, string branchName,
            ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
            {
                throw new ArgumentNullException("mstDTO");
            }
            if (String.IsNullOrEmpty(operId))
            {
                throw new ArgumentNullException("operId");
            }
            if (String.IsNullOrEmpty(branchNo))
            {
                throw new ArgumentNullException("branchNo");
            }
            try
            {
                //创建事务model
                var master = CreateApproveMasterForPos(mstDTO);
                //创建事务列表Model
                var details = CreateDetailForPos(mstDTO.sheet_no);
                //对单据进行审核的校验
                if (!_sheetVal.ValidateBeforeApprove(master, details, ref err, focus))
                {
                    return null;
                }
                using (var trans = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        //审核的前处理
                        if (!BeforeApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }
                        // Only the properties in this list are marked as changed, so the approval
                        // writes just those master columns.
                        var propertyList = GetMasterApproveProperties();
                        Repository.UpdateProperties(master, propertyList);

                        // The save happens before AfterApprove, so the post-approve step runs
                        // against the already-written approval inside the same uncommitted
                        // transaction.
                        Repository.Save();
                        //审核的后处理
                        if (!AfterApprove(master, details, operId, branchNo, ref err))
                        {
                            return null;
                        }
                        trans.Commit();

                    }
                    catch (OptimisticConcurrencyException)
                    {
                        trans.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception error)
                    {
                        trans.Rollback();
                        err = error.Message;
                        return null;
                    }
                }
                //构造返回dto
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // Same message as the inner handler, for a conflict that surfaces outside the
                // transaction block.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception error)
            {
                err = error.Message;
                return null;
            }
        }
        #endregion

    }
}
