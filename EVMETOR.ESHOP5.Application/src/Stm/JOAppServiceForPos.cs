/*
 * Saves a sheet master with its detail rows, approves a saved sheet, and fills cost, retail and
 * tax amounts on a detail DTO. SaveSheet takes the new or the update path depending on whether the
 * master DTO has a sheet number. It turns the DTOs into t_im_sheet_master and t_im_sheet_detail
 * entities, then runs a before-hook, the validator, the save and an after-hook, and commits only
 * when every step succeeds. ApproveSheet reloads the stored master and its details, marks the
 * master approved and writes only the approval properties. Both methods report failure by
 * returning null and putting the message in err; they throw only for missing required arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class JOAppServiceForPos : JOAppService
    {
        /// <summary>
        /// One validator instance serves the new, update and approve checks of this service.
        /// </summary>
        JOValidatorForPos _sheetVal = new JOValidatorForPos();

        /// <summary>
        /// 保存单据
        /// </summary>
        /// <param name="mstDTO"></param>
        /// <param name="detDTOs"></param>
        /// <param name="operId"></param>
        /// <param name="operName"></param>
        /// <param name="branchNo"></param>
        /// <param name="branchName"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        public override JOMasterDTO SaveSheet(JOMasterDTO mstDTO, List<JODetailDTO> detDTOs
            , List<JODetailDTO> addedDetDTOs, List<JODetailDTO> deletedDetDTOs, List<JODetailDTO> updatedDetDTOs
            , string operId, string operName
            , string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            // These argument checks throw before any work is done; every later failure is reported
            // through err instead.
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
                // An empty sheet number means the sheet has never been saved, so a fresh master is
                // created; otherwise the existing sheet is updated.
                if (String.IsNullOrEmpty(mstDTO.sheet_no))//新增
                {
                    t_im_sheet_master master = CreateNewMaster(mstDTO, operId, branchNo);

                    // Each detail is built with the master's sheet_no, so every row carries the
                    // master's number.
                    List<t_im_sheet_detail> dets = detDTOs
                        .Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    using (var dbTran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // On the new path, validation runs inside the transaction after
                            // BeforeNewSave, so it sees any changes that hook made.
                            BeforeNewSave(master, dets, operId, branchNo);

                            if (!_sheetVal.ValidateBeforeNewSave(master, dets, ref err, focus))
                            {
                                // Returning here leaves the transaction uncommitted, and err
                                // already holds the validator's message.
                                return null;
                            }
                            if (!SaveNew(master, dets, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            if (!AfterNewSave(master, dets, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            // Commit comes only after AfterNewSave succeeds, so a failure at any
                            // earlier step leaves nothing committed.
                            dbTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            // The transaction is rolled back and the exception rethrown, so the
                            // outer handlers turn it into err and a null result.
                            dbTran.Rollback();
                            throw ex;
                        }
                    }
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else//修改
                {
                    t_im_sheet_master master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    List<t_im_sheet_detail> dets = detDTOs
                        .Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    // The added, deleted and updated lists are optional; a null list stays null
                    // and is passed on as null.
                    List<t_im_sheet_detail> addedDets = addedDetDTOs == null ? null : addedDetDTOs
                        .Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    List<t_im_sheet_detail> deletedDets = deletedDetDTOs == null ? null : deletedDetDTOs
                        .Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    List<t_im_sheet_detail> updatedDets = updatedDetDTOs == null ? null : updatedDetDTOs
                        .Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    // Unlike the new path, update validation runs before the transaction and
                    // before BeforeUpdateSave, on the entities as built from the DTOs.
                    if (!_sheetVal.ValidateBeforeUpdateSave(master, dets, addedDets, updatedDets, deletedDets, ref err, focus))
                    {
                        return null;
                    }
                    using (var dbTran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, dets, addedDets, deletedDets, updatedDets, operId, branchNo);

                            if (!SaveUpdate(master, dets, addedDets, deletedDets, updatedDets, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            if (!AfterUpdateSave(master, dets, addedDets, deletedDets, updatedDets, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            dbTran.Commit();
                        }
                        catch (Exception ex)
                        {
                            dbTran.Rollback();
                            throw ex;
                        }
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                // The caller gets back the same DTO instance it passed in, filled in place by the
                // Deal...ReturnMasterDTO call.
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrency conflict gets a fixed message asking the user to reopen the sheet;
                // any other exception passes its own message through.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        public void CompletePriceInfoForPos(JODetailDTO item, string stockNo)
        {
            List<PriceDTO> priceDTOs = base.getItemPriceBase(new List<string> { item.item_no }, stockNo, "3");//进价
            List<PriceDTO> salePriceDTOs = base.getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");//零售价

            // The retail price is read only when a cost price was found; with no cost price, price
            // and sale_price keep their incoming values.
            if (priceDTOs.Any())
            {
                item.price = priceDTOs.First().price;
                if (salePriceDTOs.Any())
                {
                    item.sale_price = salePriceDTOs.First().price;//添加零售价
                }
            }
            // The amounts are recomputed from whatever price the item now holds, and a null
            // operand makes the result null. Example: price 10 and real_qty 3 give sub_amt 30.
            item.sub_amt = item.price * item.real_qty;
            // Tax is taken out of a tax-inclusive amount: with sub_amt 30 and tax 0.2, 30 / 1.2 *
            // 0.2 = 5.
            item.tax_amt = (item.sub_amt / (1 + item.tax)) * item.tax;
            item.sale_total = item.real_qty * item.sale_price;
        }

        public t_im_sheet_master CreateApproveMasterForPos(JOMasterDTO master)
        {
            string sheetNo = string.Empty;
            if (master != null)
            {
                sheetNo = master.sheet_no;
            }
            // The master is loaded from storage rather than built from the DTO, and only the
            // approval fields change; if no row matches, null is returned.
            t_im_sheet_master tempMaster = base.Repository.t_im_sheet_master.Find(sheetNo);
            if (tempMaster != null)
            {
                tempMaster.confirm_man = master.confirm_man;
                tempMaster.work_date = DateTime.Now;
                tempMaster.approve_flag = ApproveFlag.Approved;
                tempMaster.voucher_no = string.Empty;
            }
            return tempMaster;
        }

        /// <summary>
        /// 读取明細信息
        /// </summary>
        /// <returns></returns>
        public List<t_im_sheet_detail> CreateDetailForPos(string sheetNo)
        {
            var details = new List<t_im_sheet_detail>();
            // Details come from the stored rows for the sheet, not from the caller, so approval
            // checks what was actually saved.
            details = base.Repository.t_im_sheet_detail.Where(c => c.sheet_no == sheetNo).ToList();
            return details;
        }

        public virtual JOMasterDTO ApproveSheet(JOMasterDTO mstDTO,
            string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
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
                // If no stored master exists, a null master is handed to the validator.
                t_im_sheet_master master = CreateApproveMasterForPos(mstDTO);
                List<t_im_sheet_detail> dets = CreateDetailForPos(mstDTO.sheet_no);

                if (!_sheetVal.ValidateBeforeApprove(master, dets, ref err, focus))
                {
                    return null;
                }
                using (var dbTran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        if (!BeforeApprove(master, dets, operId, branchNo, ref err))
                        {
                            return null;
                        }

                        // Only the properties named by GetMasterApproveProperties are written, so
                        // other master columns keep their stored values; Save flushes the change
                        // inside the transaction before AfterApprove runs.
                        var properties = GetMasterApproveProperties();
                        base.Repository.UpdateProperties<t_im_sheet_master>(master, properties);
                        Repository.Save();

                        if (!AfterApprove(master, dets, operId, branchNo, ref err))
                        {
                            return null;
                        }
                        dbTran.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        // Unlike SaveSheet, failures inside the transaction are handled here and
                        // not rethrown, so the outer catches cover only the loading and validation
                        // that come before it.
                        dbTran.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        dbTran.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }
                DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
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
    }
}
