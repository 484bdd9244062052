/*
 * Validates and saves a check sheet, made of a master row, detail rows and optional barcode
 * quantity rows, and also builds a barcode stock query. SaveSheet checks its arguments, optionally
 * checks item names and barcodes, then takes the new-sheet path when sheet_no is empty and the
 * update path otherwise. Each path builds entities from the DTOs, validates them, and runs the
 * before, save and after hooks inside one database transaction. Failures are reported by returning
 * null with err set, not by throwing.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CRAppService : BaseSheetAppService<CRMasterDTO,
        CRDetailDTO, CROrderDTO, 
        t_im_check_master, t_im_check_detail>
    {
        #region 重写基类

        /// <summary>
        /// Returns a deferred query over barcode stock rows for one item in the given stock,
        /// projected to ItemBarcodeDTO, so callers can still add filters or paging before it runs.
        /// </summary>
        protected virtual IQueryable<ItemBarcodeDTO> GetLikeQueryableBarcodes(string stockNo, Dictionary<string, object> queryParams, string curOperId, string curStockNo)
        {
            // Parameter values are read through dynamic ToObject<string>(), and a missing key
            // yields an empty string, so Trim below never sees null.
            string query = queryParams.ContainsKey("query") ? ((dynamic)queryParams["query"]).ToObject<string>() : "";
            string itemNo = queryParams.ContainsKey("itemNo") ? ((dynamic)queryParams["itemNo"]).ToObject<string>() : "";
            string branchNo = stockNo;

            List<Expression<Func<t_im_barcode_stock, bool>>> andConditions = new List<Expression<Func<t_im_barcode_stock, bool>>>();

            // A whitespace-only query adds no barcode filter, while the item and branch filters
            // below are always added.
            if (!String.IsNullOrEmpty(query.Trim()))
            {
                andConditions.Add(e => e.item_barcode.Contains(query.Trim()));
            }

            andConditions.Add(e => e.item_no == itemNo);
            andConditions.Add(e => e.branch_no == branchNo);

            // The condition list and item_barcode as key selector go to the repository query.
            // Nothing runs until the caller enumerates the result.
            var items = Repository.Query<
                    t_im_barcode_stock, string>
                (andConditions, e => e.item_barcode, true)
                    .Select(e => new ItemBarcodeDTO()
                    {
                        item_no = e.item_no,
                        item_barcode = e.item_barcode,
                        produce_date = e.produce_date,
                        valid_date = e.valid_date,
                        branch_no = e.branch_no,
                    });

            return items;

        }

        #endregion 重写基类

        #region R,I,U,D

        /// <summary>
        /// Returns the same mstDTO on success, or null with err describing why nothing was
        /// committed.
        /// </summary>
        public virtual  CRMasterDTO SaveSheet(CRMasterDTO mstDTO, List<CRDetailDTO> detDTOs, 
            List<CRDetailDTO> addedDetDTOs, List<CRDetailDTO> deletedDetDTOs, List<CRDetailDTO> updatedDetDTOs,
            List<BaseBarcodeQtyDTO> detBarcodeDTOs, string operId, string operName, string branchNo, string branchName,
            ref string err, FocusHelper focus = null)
        {
            // An empty operId or branchNo also throws ArgumentNullException, not just null.
            if (mstDTO == null) { throw new ArgumentNullException("mstDTO"); }
            if (detDTOs == null) { throw new ArgumentNullException("detDTOs"); }
            if (String.IsNullOrEmpty(operId)) { throw new ArgumentNullException("operId"); }
            if (String.IsNullOrEmpty(branchNo)) { throw new ArgumentNullException("branchNo"); }
            try
            {
                string strError = string.Empty;
                // Name and barcode checks against the item tables run only when the CRCheckBarcode
                // setting is on.
                if (CRCheckBarcode)
                {
                    strError = BeforeSaveSheetCheckOther(detDTOs, detBarcodeDTOs);
                }
                if (!string.IsNullOrWhiteSpace(strError))
                {
                    err = strError;
                    return null;
                }
                //新增
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    // Detail and barcode rows are built after the master so they take
                    // master.sheet_no from it.
                    t_im_check_master master = CreateNewMaster(mstDTO, operId, branchNo);

                    List<t_im_check_detail> details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    #region barcode
                    List<t_im_sheet_barcode_qty> barcodeDetails = new List<t_im_sheet_barcode_qty>();
                    // A null barcode list is saved as no barcode rows.
                    if (detBarcodeDTOs != null)
                        barcodeDetails = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master, d)).ToList();
                    #endregion barcode

                    // Validation runs before any transaction is opened, so a failure here writes
                    // nothing.
                    if (!SheetValidator.ValidateBeforeNewSave(master, details, ref err, focus)) { return null; }

                    // Returning null inside this block skips Commit, so the transaction is
                    // disposed without committing what SaveNew or AfterNewSave wrote.
                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeNewSave(master, details, operId, branchNo);
                            //保存单据
                            if (!SaveNew(master, details, barcodeDetails, operId, branchNo, ref err))
                                return null;

                            if (!AfterNewSave(master, details, operId, branchNo, ref err))
                                return null;

                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            // The rollback happens before rethrowing, and the outer catch then
                            // turns the exception into err.
                            trans.Rollback();
                            throw e;
                        }
                    }

                    // mstDTO is handed to this call with the saved master and is what the method
                    // returns at the end.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                //编辑
                else
                {
                    t_im_check_master master = CreateUpdateMaster(mstDTO, operId, branchNo);

                    List<t_im_check_detail> details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    #region barcode
                    List<t_im_sheet_barcode_qty> barcodeDetails = new List<t_im_sheet_barcode_qty>();
                    if (detBarcodeDTOs != null)
                        barcodeDetails = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master, d)).ToList();
                    #endregion barcode

                    // The update validator gets null for its three extra list arguments.
                    if (!SheetValidator.ValidateBeforeUpdateSave(
                             master, details, null, null, null, ref err, focus))
                    { return null; }
                    //子码校验
                    if (!CheckBarcodeQty(details, barcodeDetails, ref err))
                    {
                        return null;
                    }
                    // Only the update path runs the barcode quantity check above and the
                    // over-order check here.
                    SysSettingService sysSettingService = new SysSettingService();
                    // The conditions short-circuit left to right: the setting and CheckOverOrderIn
                    // are consulted only for sheet numbers starting with PI. A sheet_no shorter
                    // than two characters makes Substring throw, which the outer catch reports
                    // through err.
                    if (master.sheet_no.Substring(0, 2) == "PI" && sysSettingService.IsCheckOverOrderIn() && !CheckOverOrderIn(detDTOs, ref err))
                    {
                        return null;
                    }

                    using (DbContextTransaction trans = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, details, null, null, null,
                                operId,  branchNo);

                            //保存单据
                            if (!SaveUpdate(master, details, null, null, null, barcodeDetails, operId,  branchNo, ref err))
                                return null;

                            if (!AfterUpdateSave(master, details, null, null, null, operId,  branchNo, ref err))
                                return null;
                            trans.Commit();
                        }
                        catch (Exception e)
                        {
                            trans.Rollback();
                            throw e;
                        }
                    }

                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }



                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrency conflict from another user's edit gets its own message asking the
                // user to reopen the sheet.
                err = "此单据已被其它用户修改，请重新打开！"; return null;
            }
            catch (Exception e)
            {
                // Any other failure, including rethrown transaction errors, reaches the caller
                // only as its message.
                err = e.Message; return null;
            }
        }
        /// <summary>
        /// 保存前子码等有效性校验
        /// </summary>
        /// <param name="detDTOs"></param>
        /// <param name="detBarcodeDTOs"></param>
        /// <returns></returns>
        private string BeforeSaveSheetCheckOther(List<CRDetailDTO> detDTOs, List<BaseBarcodeQtyDTO> detBarcodeDTOs)
        {
            string err = string.Empty;
            try
            {
                // Item names and barcodes for all distinct item numbers are fetched once, in two
                // queries, and every line is then checked in memory.
                List<string> item_nos = detDTOs.Select(a => a.item_no).Distinct().ToList();
                var itemInfoCache = Repository.t_bd_item_info.Where(ii => item_nos.Contains(ii.item_no)).
                       Select(ii => new { ii.item_name, ii.item_no }).ToList();
                var barcodeCache = Repository.t_bd_item_barcode.Where(br => item_nos.Contains(br.item_no)).ToList();
                foreach (var item in detDTOs)
                {
                    // A line passes only when both item_no and the trimmed item_name match. A null
                    // name throws, which ends in the generic message below.
                    var info = itemInfoCache.Where(p => p.item_no == item.item_no && p.item_name.Trim() == item.item_name.Trim()).FirstOrDefault();
                    if (info == null || string.IsNullOrWhiteSpace(info.item_no))
                    {
                        // Messages are appended, not replaced, so a single string lists every
                        // failing line, and duplicate lines repeat their message.
                        err += string.Format("【{0}】商品名称不正确!", item.item_no);
                    }
                }
                // Barcode rows with a blank item_barcode are skipped, and a null barcode list
                // counts as empty.
                foreach (var item in detBarcodeDTOs ?? new List<BaseBarcodeQtyDTO>())
                {
                    if (!string.IsNullOrWhiteSpace(item.item_barcode))
                    {
                        var barcode = barcodeCache.Where(p => p.item_no == item.item_no && p.item_barcode.Trim() == item.item_barcode.Trim()).FirstOrDefault();
                        if (barcode == null || string.IsNullOrWhiteSpace(barcode.item_no))
                        {
                            err += string.Format("【{0}】存在异常子码【{1}】！", item.item_no, item.item_barcode);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Any exception discards the messages gathered so far and returns this single
                // message.
                err = "子码有效性校验异常";
            }
            // An empty string means every check passed.
            return err;
        }

        #endregion

    }



}
