/*
 * Saves a warehouse sheet (a master row plus its detail rows) through the shared business base
 * class, for both new and existing sheets. SaveSheet picks the path from whether the incoming
 * master has a sheet number. Each path builds entities from the DTOs, runs the validator and the
 * base-class before, save and after hooks, and writes extension rows inside one database
 * transaction. It then copies the stored values back onto the caller's DTO. Errors reach the
 * caller as a null result with a message in err, not as exceptions, except for the argument
 * checks.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Extensions;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class MMAppService : BaseBusinessAppService<MMMasterDTO, MMDetailDTO, MMOrderDTO, MMItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {

        /// <summary>
        /// Writes values produced during a new save back onto the caller's DTO, such as the sheet
        /// number created for the new master and its time stamp and amount.
        /// </summary>
        protected override void DealNewReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.sheet_no = master.sheet_no;
            mstDTO.oper_id = operId;
            mstDTO.oper_name = operName;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.sheet_amt = master.sheet_amt;
            mstDTO.print_num = master.print_num;
        }

        /// <summary>
        /// Runs CombineStaToComponent before the base after-save hook. If that step fails, the base
        /// hook is skipped and its message stays in err.
        /// </summary>
        protected override bool AfterNewSave(t_wm_sheet_master master, List<t_wm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            if (!CombineStaToComponent(master, details, ref err))
                return false;
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Returns the same mstDTO instance, updated, on success, and null on any failure with err
        /// filled in. The argument checks throw before the try block, so they are not turned into
        /// err messages.
        /// </summary>
        public override MMMasterDTO SaveSheet(MMMasterDTO mstDTO, List<MMDetailDTO> detDTOs, List<MMDetailDTO> addedDetDTOs, List<MMDetailDTO> deletedDetDTOs, List<MMDetailDTO> updatedDetDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null)
                throw new ArgumentNullException("mstDTO");

            if (detDTOs == null)
                throw new ArgumentNullException("detDTOs");

            if (string.IsNullOrEmpty(operId))
                throw new ArgumentNullException("operId");

            if (string.IsNullOrEmpty(branchNo))
                throw new ArgumentNullException("branchNo");

            try
            {
                // An empty sheet number means the sheet has not been stored yet, so the insert
                // path is used; otherwise the sheet is updated.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    var master = CreateNewMaster(mstDTO, operId, branchNo);
                    // The details are built after CreateNewMaster so that they carry the sheet
                    // number it assigned.
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();


                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeNewSave(master, details, operId, branchNo);

                            // Unlike the update path, this validation runs inside the transaction,
                            // after BeforeNewSave has had a chance to adjust the entities.
                            if (!_mmValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                            {
                                // Returning here leaves the using block without Commit, so nothing
                                // done in the transaction is committed.
                                return null;
                            }

                            if (!SaveNew(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }

                            List<t_wm_sheet_detail_extension> detailExtensions = CreateExtensionDetail(detDTOs, details);
                            var b1 = _mmValidator.ValidateMMSave(master, detailExtensions, ref err, focus);
                            bool b2 = _mmValidator.ValidateMilkPlanDate(master, detailExtensions, ref err, focus);
                            // Both checks always run so that each can report through err. The save
                            // stops when either one returns true.
                            if (b1 || b2)
                            {
                                return null;
                            }
                            Repository.Add(detailExtensions);

                            // Saves the extension rows before AfterNewSave, so the after-save step
                            // runs against data already written in this transaction.
                            Repository.Save();

                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            // Rolls back and rethrows so that the outer catch blocks turn the
                            // exception into an err message.
                            transaction.Rollback();
                            throw;
                        }
                    }

                    // Runs only after Commit, so the DTO is changed only when the sheet was
                    // stored.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else
                {
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);

                    // The full detail list is built next to the added, deleted and updated sets,
                    // because validation and SaveUpdate take all of them. A null change list stays
                    // null instead of becoming empty.
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    var addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    var updatedDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList() : null;
                    // Removal needs only the key, so each deleted detail becomes an extension
                    // entity holding only its flow_id.
                    var deErTemp = deletedDetDTOs != null ? deletedDetDTOs.Select(d => new t_wm_sheet_detail_extension { flow_id = d.flow_id }).ToList() : null;

                    // This check runs before any transaction is opened, so a rejected update never
                    // touches the database.
                    if (!_mmValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                    {
                        return null;
                    }

                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            // Only the added details get new extension rows. Extensions for the
                            // whole detail list are built just to be validated.
                            List<t_wm_sheet_detail_extension> deTemp = CreateExtensionDetail(addedDetDTOs, addedDetails);
                            List<t_wm_sheet_detail_extension> detailExtensions = CreateExtensionDetail(detDTOs, details);

                            var b1 = _mmValidator.ValidateMMSave(master, detailExtensions, ref err, focus);
                            bool b2 = _mmValidator.ValidateMilkPlanDate(master, detailExtensions, ref err, focus);
                            if (b1 || b2)
                            {
                                return null;
                            }

                            Repository.Add(deTemp);
                            // Removal is skipped when no details were deleted, so an empty or null
                            // set makes no remove call.
                            if (deErTemp != null && deErTemp.Count > 0)
                            {
                                Repository.Remove(deErTemp);
                            }
                            Repository.Save();

                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }
                            transaction.Commit();
                        }
                        catch (Exception)
                        {
                            transaction.Rollback();
                            throw;
                        }
                    }

                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }

                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Any other failure, including one rethrown after a rollback, gives the
                // exception's message to the caller.
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// After an update, only the modifier fields, the new time stamp and the amount are copied
        /// back; the operator name comes from the caller, not from the entity.
        /// </summary>
        protected override void DealUpdateReturnMasterDTO(MMMasterDTO mstDTO, t_wm_sheet_master master, string operId, string operName, string branchNo, string branchName)
        {
            mstDTO.modify_id = master.modified_id;
            mstDTO.modify_name = operName;
            mstDTO.modify_date = master.modified_date;
            mstDTO.time_stamp = master.time_stamp;
            mstDTO.sheet_amt = master.sheet_amt;
        }

        /// <summary>
        /// Builds a detached master from the DTO with only the editable fields, stamps the modifier
        /// and current time, and resets approve_flag to NotApproved. The delivery area id is stored
        /// in the other column, and time_stamp is carried over unchanged from the DTO.
        /// </summary>
        protected override t_wm_sheet_master CreateUpdateMaster(MMMasterDTO dto, string operId, string branchNo)
        {
            var master = new t_wm_sheet_master
            {
                sheet_no = dto.sheet_no,
                branch_no = dto.branch_no,
                memo = dto.memo,
                valid_date = dto.valid_date,
                pay_date = dto.pay_date,
                time_stamp = dto.time_stamp,

                modified_id = operId,
                modified_date = DateTime.Now,

                approve_flag = ApproveFlag.NotApproved,
                pay_way = dto.pay_way,
                other1 = dto.other1,
                order_man = dto.order_man,
                voucher_no = dto.voucher_no,
                discount = dto.discount,
                other = dto.deliveryAreaId,
            };

            return master;

        }
        /// <summary>
        /// Lists, as property expressions, the master columns handed to the base class for an
        /// update. approve_flag and time_stamp, though set in CreateUpdateMaster, are not among
        /// them, while sheet_amt and supcust_no are.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            var pros = new List<System.Linq.Expressions.Expression<Func<t_wm_sheet_master, object>>>();
            pros.Add(e => e.branch_no);
            pros.Add(e => e.memo);
            pros.Add(e => e.modified_date);
            pros.Add(e => e.modified_id);
            pros.Add(e => e.order_man);
            pros.Add(e => e.sheet_amt);
            pros.Add(e => e.supcust_no);
            pros.Add(e => e.pay_date);
            pros.Add(e => e.valid_date);
            pros.Add(e => e.other);
            pros.Add(e => e.pay_way);
            pros.Add(e => e.other1);
            pros.Add(e => e.voucher_no);
            pros.Add(e => e.discount);
            return pros;
        }

    }
}
