/*
 * Saves and approves purchase sheets for the POS client, and fills price and item data into detail
 * lines. SaveSheet takes the new-sheet path when the sheet number is empty and the update path
 * otherwise. Each path turns the DTOs into entities, then runs the Before, Save and After hooks
 * inside one database transaction. ApproveSheet loads the stored master and its details, stamps
 * the approval fields, and writes only the approval properties inside its own transaction.
 * Failures come back as null, with the reason in err, rather than as exceptions.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Data.Entity;
using EVMETOR.ESHOP5.Application.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppServiceForPos : PIAppService
    {

        public override PIMasterDTO SaveSheet(PIMasterDTO mstDTO, List<PIDetailDTO> detDTOs, List<PIDetailDTO> addedDetDTOs, List<PIDetailDTO> deletedDetDTOs, List<PIDetailDTO> updatedDetDTOs, string operId, string operName,
            string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (detDTOs == null) throw new ArgumentNullException("detDTOs");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                // An empty sheet number means the sheet has never been stored. Any other value is
                // treated as an update of an existing sheet.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    #region 新增保存处理

                    var master = this.CreateNewMaster(mstDTO, operId, branchNo);
                    // Details are built after the master so that each detail takes master.sheet_no
                    // as it stands once the master has been created.
                    var details = detDTOs.Select(d => this.CreateDetail(master.sheet_no, d)).ToList();

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            this.BeforeNewSave(master, details, operId, branchNo);

                            //保存前验证,包括单头内容、单身内容、库存是否够等等
                            if (!_sheetVal.ValidateBeforeNewSave(master, details, ref err, focus)) return null;

                            //保存到数据库
                            if (!this.SaveNew(master, details, operId, branchNo, ref err)) return null;

                            // An early return of null leaves the using block without Commit, so
                            // the transaction is disposed uncommitted and none of this sheet's
                            // writes are kept.
                            if (!this.AfterNewSave(master, details, operId, branchNo, ref err)) return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }

                    //完成对单头对象和单身对象的其它值的设置
                    this.DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                    #endregion
                }
                else
                {
                    #region 更新保存处理

                    var master = this.CreateUpdateMaster(mstDTO, operId, branchNo);
                    var details = detDTOs.Select(d => this.CreateDetail(master.sheet_no, d)).ToList();
                    // A null list of added, deleted or updated lines stays null instead of
                    // becoming empty, so the validator and the save hooks must accept null.
                    var addedDetails = addedDetDTOs != null ? addedDetDTOs.Select(d => this.CreateDetail(master.sheet_no, d)).ToList() : null;
                    var deletedDetails = deletedDetDTOs != null ? deletedDetDTOs.Select(d => this.CreateDetail(master.sheet_no, d)).ToList() : null;
                    var updatedDetails = updatedDetDTOs != null ? updatedDetDTOs.Select(d => this.CreateDetail(master.sheet_no, d)).ToList() : null;

                    //保存前验证,包括单头内容、单身内容、库存是否够等等
                    if (!_sheetVal.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus)) return null;

                    using (var tran = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            this.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

                            //保存到数据库
                            if (!this.SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;

                            if (!this.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                                return null;

                            tran.Commit();
                        }
                        catch (Exception ex)
                        {
                            tran.Rollback();
                            throw ex;
                        }
                    }

                    //完成对单头对象和单身对象的其它值的设置
                    this.DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                    #endregion
                }

                // The caller's DTO is returned after the Deal...ReturnMasterDTO step has filled in
                // its remaining values.
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrent edit of the same sheet ends here, through the rethrow from the
                // inner catch. The caller gets a fixed message asking for the sheet to be
                // reopened.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Fills sale price and cost price for one line, then derives the amounts. A price or cost
        /// that isn't found leaves the line's existing value unchanged.
        /// </summary>
        public void CompletePriceInfoForPos(PIDetailDTO item, string stockNo)
        {
            var prices = getItemPriceBase(new List<string> { item.item_no }, stockNo, "2");
            if (prices.Any())
            {
                item.sale_price = prices.First().price;
            }

            var costPrice = GetAvgCost(new List<string> { item.item_no }, stockNo);
            if (costPrice.Any())
            {
                item.cost_price = costPrice.First().price;
            }

            item.sub_amt = item.price * item.real_qty;
            // Takes the tax out of a tax-inclusive amount. For example, sub_amt 113 with tax 0.13
            // gives 113 / 1.13 * 0.13 = 13.
            item.tax_amt = item.sub_amt / (item.tax + 1) * item.tax;
            item.sale_total = item.real_qty * item.sale_price;
            // A positive difference means the line sells for more than its purchase amount.
            item.difference_price = item.sale_total - item.sub_amt;
        }

        /// <summary>
        /// Copies tax rate and size from the item master, looked up by primary key. Nothing changes
        /// when the item isn't found.
        /// </summary>
        public void CompleteItemInfo(PIDetailDTO item)
        {
            string itemNo = item.item_no;
            var info = base.Repository.t_bd_item_info.Find(itemNo);
            if (info != null)
            {
                item.tax = info.purchase_tax;
                item.item_size = info.item_size;
                // Converts units into purchase packs. For example, real_qty 24 with purchase_spec
                // 12 gives large_qty 2. A spec of zero or null is treated as 1 to avoid dividing
                // by zero, and a null quantity counts as 0.
                item.large_qty = (item.real_qty ?? 0) / (info.purchase_spec == 0 || info.purchase_spec == null ? 1 : info.purchase_spec);
                item.product_area = item.product_area;
            }
        }

        /// <summary>
        /// Loads the stored master and marks it approved in memory. It returns null when no row
        /// matches the sheet number, or when master is null, because the lookup then uses an empty
        /// key.
        /// </summary>
        public t_pm_sheet_master CreateApproveMasterForPos(PIMasterDTO master)
        {
            string sheetNo = string.Empty;
            if (master != null)
            {
                sheetNo = master.sheet_no;
            }
            t_pm_sheet_master uMaster = base.Repository.t_pm_sheet_master.Find(sheetNo);
            if (uMaster != null)
            {
                uMaster.confirm_man = master.confirm_man;
                // The work date is the server's local time at approval, not a time sent by the
                // client.
                uMaster.work_date = DateTime.Now;
                uMaster.approve_flag = ApproveFlag.Approved;
                uMaster.voucher_no = string.Empty;
            }
            return uMaster;
        }

        /// <summary>
        /// Reads every stored detail row of the sheet from the database, not from the DTO. The
        /// result is empty when the sheet has no lines.
        /// </summary>
        public List<t_pm_sheet_detail> CreateDetailForPos(string sheetNo)
        {
            List<t_pm_sheet_detail> uDetail = new List<t_pm_sheet_detail>();
            uDetail = Repository.t_pm_sheet_detail.Where(c => c.sheet_no == sheetNo).ToList();
            return uDetail;
        }

        public virtual PIMasterDTO ApproveSheet(PIMasterDTO mstDTO, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            if (mstDTO == null) throw new ArgumentNullException("mstDTO");
            if (string.IsNullOrEmpty(operId)) throw new ArgumentNullException("operId");
            if (string.IsNullOrEmpty(branchNo)) throw new ArgumentNullException("branchNo");

            try
            {
                // Approval works on what is stored in the database. Only sheet_no and confirm_man
                // are taken from the DTO.
                t_pm_sheet_master master = CreateApproveMasterForPos(mstDTO);
                List<t_pm_sheet_detail> details = CreateDetailForPos(mstDTO.sheet_no);
                // The validator may receive a null master when the sheet wasn't found.
                if (!_sheetVal.ValidateBeforeApprove(master, details, ref err, focus)) return null;

                using (var tran = Repository.Database.BeginTransaction())
                {
                    try
                    {
                        if (!this.BeforeApprove(master, details, operId, branchNo, ref err))
                            return null;

                        var properties = GetMasterApproveProperties();
                        // Only the properties in the approval list are written, so other columns
                        // of the loaded master aren't saved by this step.
                        Repository.UpdateProperties(master, properties);
                        Repository.Save();

                        // AfterApprove runs after Save inside the same transaction, so a false
                        // result discards the approval too.
                        if (!this.AfterApprove(master, details, operId, branchNo, ref err))
                            return null;

                        tran.Commit();
                    }
                    catch (System.Data.Entity.Core.OptimisticConcurrencyException)
                    {
                        tran.Rollback();
                        err = "此单据已被其它用户修改，请重新打开！";
                        return null;
                    }
                    catch (Exception ex)
                    {
                        tran.Rollback();
                        err = ex.Message;
                        return null;
                    }
                }

                // The DTO is only updated once the commit has succeeded.
                this.DealApproveReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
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
