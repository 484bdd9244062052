/*
 * Saves a check-record sheet (a master row, its detail lines and optional barcode quantities)
 * either as a new sheet or as an edit of an existing one, choosing the path by whether the master
 * DTO already carries a sheet number. Both paths convert DTOs to entities, validate outside any
 * transaction, and then run the before-save, save and after-save steps inside one database
 * transaction. For edits, the stored detail rows loaded by GetDetailsExistItemNos are matched on
 * item_no to split the incoming lines into added, updated and deleted sets. Apart from the
 * argument checks, failures come back as a null result with err set rather than as exceptions.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Core;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class YPAppService : BaseSheetAppService<YPMasterDTO, YPDetailDTO, YPOrderDTO, t_im_checkrecord_master, t_im_checkrecord_detail>
    {
        #region 重写保存方法
        /// <summary>
        /// On success, returns the same mstDTO instance the caller passed, after it has been filled
        /// in by the write-back step. On failure, returns null and leaves the reason in err.
        /// </summary>
        public virtual YPMasterDTO SaveSheet(YPMasterDTO mstDTO, List<YPDetailDTO> detDTOs, List<YPDetailDTO> addedDetDTOs, List<YPDetailDTO> deletedDetDTOs, List<YPDetailDTO> updatedDetDTOs, List<YPBarcodeQtyDTO> detBarcodeDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            #region check arguments
            // These checks sit outside the try, so these exceptions reach the caller instead of
            // being turned into err. detBarcodeDTOs and focus may be null.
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
            #endregion
            try
            {
                // A null or empty sheet_no selects the new-sheet path. The details are keyed with
                // master.sheet_no read from the created master, not with the DTO's value.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    #region 保存新单据
                    //(单头)从DTO转换为Entity并填充必要属性
                    var master = CreateNewMaster(mstDTO, operId, branchNo);

                    //(单身)从DTO转换为Entity并填充必要属性
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    //(单身条码)从DTO转换为Entity并填充必要属性
                    List<t_im_sheet_barcode_qty> barcodeDetails = new List<t_im_sheet_barcode_qty>();
                    // A null barcode list leaves an empty list, so the save step never receives
                    // null.
                    if (detBarcodeDTOs != null)
                    {
                        barcodeDetails = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master,d)).ToList();
                    }

                    //1.1)保存前校验
                    if (!this.SheetValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                    {
                        // Validation runs before a transaction is opened, so a rejected sheet
                        // touches nothing in the database.
                        return null;
                    }

                    //2)开启事务
                    using (var tran = this.Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //3.1)保存前处理
                            BeforeNewSave(master, details, operId, branchNo);

                            //3.2)保存更新数据
                            if (!this.SaveNew(master, details, barcodeDetails, operId, branchNo, ref err))
                            {
                                // Returning here skips Commit, and disposing the uncommitted
                                // transaction discards what BeforeNewSave and SaveNew wrote.
                                return null;
                            }

                            //3.3)保存后处理
                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                            {
                                return null;
                            }

                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            tran.Rollback();
                            // The rethrown exception lands in the outer handlers, which turn it
                            // into a null result with err set.
                            throw e;
                        }
                    }
                    #endregion

                    #region 处理新单回写信息
                    // Runs only after a successful commit, copying the saved master values back
                    // into mstDTO.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                    #endregion
                }
                else
                {
                    #region 保存已有单据

                    //(单头)从DTO转换为Entity并填充必要属性
                    var master = CreateUpdateMaster(mstDTO, operId, branchNo);

                    //(单身)从DTO转换为Entity并填充必要属性
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    //(单身条码)从DTO转换为Entity并填充必要属性
                    List<t_im_sheet_barcode_qty> barcodeDetails = new List<t_im_sheet_barcode_qty>();
                    if (detBarcodeDTOs != null)
                    {
                        barcodeDetails = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master, d)).ToList();
                    }

                    //1.1)boost
                    var itemNos = GetDetailsExistItemNos(master.sheet_no);
                    // The stored flow_id is copied onto each incoming line with the same item_no,
                    // so updates target existing rows. If item_no repeats among the stored rows,
                    // the first match wins.
                    foreach (var det in details)
                    {//fill flow_id
                        var temp = itemNos.FirstOrDefault(e => e.item_no == det.item_no);
                        if (temp != null)
                        {
                            det.flow_id = temp.flow_id;
                        }
                    }

                    //1.2)add detail
                    var addedDetails = details.Where(dt => !itemNos.Select(q => q.item_no).Contains(dt.item_no)).ToList();

                    //1.3)update detail
                    var updatedDetails = (from ud in details
                                          join ins in itemNos on ud.item_no equals ins.item_no
                                          where ud.c_qty != ins.c_qty || ud.f_qty != ins.f_qty || ud.m_qty != ins.m_qty
                                          select ud).ToList();

                    //1.4)delete detail
                    var deletedDetails = itemNos.Where(ins => !details.Select(q => q.item_no).Contains(ins.item_no)).Select(t =>
                    {
                        // Example: stored items A and B, incoming B and C. C is added, A is
                        // deleted, and B is updated only if its c_qty, f_qty or m_qty differs.
                        // Deleted rows are stub entities carrying just flow_id, sheet_no and
                        // item_no.
                        var del_det = new t_im_checkrecord_detail();
                        del_det.flow_id = t.flow_id;
                        del_det.sheet_no = master.sheet_no;
                        del_det.item_no = t.item_no;
                        return del_det;
                    }).ToList();

                    //1.5)验证相关
                    if (!this.SheetValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, focus))
                    {
                        return null;
                    }

                    //2)开启事务
                    using (var tran = this.Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            //3.1)保存前处理
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

                            //3.2)保存更新数据
                            if (!this.SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, barcodeDetails, operId, branchNo, ref err))
                            {
                                // As on the new path, leaving without Commit lets the disposed
                                // transaction drop the partial update.
                                return null;
                            }

                            //3.3)保存后处理
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err))
                            {
                                return null;
                            }

                            tran.Commit();
                        }
                        catch (Exception e)
                        {
                            tran.Rollback();
                            throw e;
                        }
                    }
                    #endregion

                    #region 处理已有单修改回写信息
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);

                    #endregion
                }

                // The caller's DTO, now holding the written-back values, is the success signal.
                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // An optimistic-concurrency conflict during the save is reported with a fixed
                // message asking the user to reopen the sheet.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Reads the currently stored detail rows of one sheet with raw SQL. The columns map by
        /// name onto YPItemQtyDetHelper, giving flow_id, item_no and the three quantities that
        /// SaveSheet uses for its diff.
        /// </summary>
        protected virtual List<YPItemQtyDetHelper> GetDetailsExistItemNos(string sheetNo)
        {
            var sql = @"select flow_id,item_no,c_qty,f_qty,m_qty from t_im_checkrecord_detail where sheet_no=@sheet_no";
            // A null sheetNo is sent as an empty string, so the parameter always has a value.
            // ToList materializes the result once, so the repeated lookups in SaveSheet do not
            // re-query the database.
            var details = this.Repository.Database.SqlQuery<YPItemQtyDetHelper>(sql, new SqlParameter("@sheet_no", sheetNo ?? string.Empty)).ToList();
            return details;
        }

        #region 重写保存方法
        #endregion
    }
}
