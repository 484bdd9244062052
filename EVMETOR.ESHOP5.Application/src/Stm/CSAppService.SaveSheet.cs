/*
 * Builds optional query filters over barcode stock rows, and saves a sheet made of one master row,
 * detail lines and barcode quantity rows, either as a new sheet or as an update to an existing
 * one. SaveSheet turns the incoming DTOs into entities, validates them, then runs a before-hook,
 * the save and an after-hook inside one database transaction. The transaction is committed only
 * when every step succeeds. Failures reach the caller through the err reference parameter and a
 * null result. Invalid arguments are thrown as exceptions instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Data.Common;
using System.Data.Entity;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Infrastructure;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 组合拆分单应用服务类
    /// </summary>
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// 创建条码库存查询的条件过滤语句
        /// </summary>
        /// <param name="dicQueryParams">查询条件集</param>
        /// <returns>条件语句</returns>
        protected virtual List<Expression<Func<t_im_barcode_stock, bool>>> CreateLoadBarcodeStockWhereExpr(Dictionary<string, object> dicQueryParams)
        {
            // Each filter is returned as a separate expression so the caller can apply them one by
            // one; an empty list means no filtering.
            var whereExprs =
                new List<Expression<Func<t_im_barcode_stock, bool>>>();
            // The value is read through dynamic and its ToObject<string>() member, so a missing
            // key and an empty value both give "" and add no filter.
            string query = dicQueryParams.ContainsKey("query") ? ((dynamic)dicQueryParams["query"]).ToObject<string>() : "";
            if (!String.IsNullOrEmpty(query))
            {
                // This is a substring match, so a query of "123" keeps any barcode containing
                // those digits anywhere.
                whereExprs.Add(e => e.item_barcode.Contains(query));
            }
            string branchNo = dicQueryParams.ContainsKey("branchNo") ? ((dynamic)dicQueryParams["branchNo"]).ToObject<string>() : "";
            if (!String.IsNullOrEmpty(branchNo))
            {
                whereExprs.Add(e => e.branch_no == branchNo);
            }
            // Unlike the other two keys, itemNo is converted with Convert.ToString instead of
            // ToObject<string>().
            string itemNo = dicQueryParams.ContainsKey("itemNo") ? Convert.ToString((dynamic)dicQueryParams["itemNo"]) : "";
            if (!String.IsNullOrEmpty(itemNo))
            {
                whereExprs.Add(e => e.item_no == itemNo);
            }
            return whereExprs;
        }

        /// <summary>
        /// 保存组合拆分单(新增或者更新)
        /// </summary>
        /// <param name="mstDTO">组合拆分单主表业务传输实体</param>
        /// <param name="detDTOs">组合拆分单明细业务传输实体集合</param>
        /// <param name="addedDetDTOs">已经被新增的组合拆分单明细业务传输实体集合</param>
        /// <param name="deletedDetDTOs">已经被删除的组合拆分单明细业务传输实体集合</param>
        /// <param name="updatedDetDTOs">已经被修改的组合拆分单明细业务传输实体集合</param>
        /// <param name="detBarcodeDTOs">组合拆分单单据关联条码集合</param>
        /// <param name="operId">业务操作员Id</param>
        /// <param name="operName">业务操作员名</param>
        /// <param name="branchNo">业务机构编号</param>
        /// <param name="branchName">业务机构名</param>
        /// <param name="err">输出：错误信息</param>
        /// <returns>组合拆分单主表业务传输实体</returns>
        public CSMasterDTO SaveSheet(CSMasterDTO mstDTO,
            List<CSDetailDTO> detDTOs,
            List<CSDetailDTO> addedDetDTOs,
            List<CSDetailDTO> deletedDetDTOs,
            List<CSDetailDTO> updatedDetDTOs,
            List<BaseBarcodeQtyDTO> detBarcodeDTOs,
            string operId,
            string operName,
            string branchNo,
            string branchName,
            ref string err)
        {
            // Only the master, the full detail list, operId and branchNo are required; the added,
            // deleted and updated lists and detBarcodeDTOs may be null.
            if (mstDTO == null) { throw new ArgumentNullException("mstDTO"); }
            if (detDTOs == null) { throw new ArgumentNullException("detDTOs"); }
            if (String.IsNullOrEmpty(operId)) { throw new ArgumentNullException("operId"); }
            if (String.IsNullOrEmpty(branchNo)) { throw new ArgumentNullException("branchNo"); }
            try
            {
                // An empty sheet_no selects the insert path; any non-empty value is treated as an
                // existing sheet to update.
                if (String.IsNullOrEmpty(mstDTO.sheet_no)) //新增
                {
                    t_im_comb_split_master master = CreateNewMaster(mstDTO, operId, branchNo);
                    List<t_im_comb_split_detail> masterDetails = new List<t_im_comb_split_detail>();
                    foreach (CSDetailDTO detDTO in detDTOs)
                    {
                        // Each detail is built with the master's sheet_no, so CreateNewMaster must
                        // have set it before this loop.
                        masterDetails.Add(CreateDetail(master.sheet_no, detDTO));
                    }
                    List<t_im_sheet_barcode_qty> masterBarcodes = new List<t_im_sheet_barcode_qty>();
                    if (detBarcodeDTOs != null)
                    {
                        // The barcode list built from detBarcodeDTOs is extended below, so both
                        // sources end up in one list.
                        masterBarcodes = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master, d)).ToList();
                    }
                    if (mstDTO.barcode_group != null && mstDTO.barcode_group.Count > 0)
                    {
                        foreach (BarcodeDTO bg in mstDTO.barcode_group)
                        {
                            // Barcode group rows belong to the master's item_no with line_no 0
                            // rather than to a detail line. For example, a group of two barcodes
                            // adds two rows, each with line_no 0 and its own qty.
                            t_im_sheet_barcode_qty barcodeQtyEntity = new t_im_sheet_barcode_qty()
                            {
                                item_no = mstDTO.item_no,
                                item_barcode = bg.item_barcode,
                                line_no = 0,
                                qty = bg.qty,
                                sheet_no = master.sheet_no,
                                trans_no = master.trans_no
                            };
                            masterBarcodes.Add(barcodeQtyEntity);
                        }
                    }
                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            // On this path the before-hook runs ahead of validation and inside the
                            // transaction.
                            BeforeNewSave(master, masterDetails, operId, branchNo);
                            // A failed validation returns null while the transaction is still open
                            // and not yet committed, so nothing from this save is committed.
                            if (!SheetValidator.ValidateBeforeNewSave(master, masterDetails, ref err, null))
                            { return null; }
                            if (!SaveNew(master, masterDetails, masterBarcodes, ref err)) { return null; }
                            if (!AfterNewSave(master, masterDetails, operId, branchNo, ref err)) { return null; }
                            // Commit is reached only when validation, SaveNew and AfterNewSave all
                            // succeed.
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            // An exception is rolled back here and rethrown to the outer catch,
                            // which puts its message into err.
                            transaction.Rollback();
                            throw ex;
                        }
                    }
                    // The returned DTO is filled from the saved master only after the commit.
                    DealNewReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                else //更新
                {
                    t_im_comb_split_master master = CreateUpdateMaster(mstDTO, operId, branchNo);
                    List<t_im_comb_split_detail> details = new List<t_im_comb_split_detail>();
                    foreach (CSDetailDTO detDTO in detDTOs)
                    {
                        details.Add(CreateDetail(master.sheet_no, detDTO));
                    }

                    List<t_im_sheet_barcode_qty> masterBarcodes = new List<t_im_sheet_barcode_qty>();
                    if (detBarcodeDTOs != null)
                    {
                        masterBarcodes = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master, d)).ToList();
                    }
                    if (mstDTO.barcode_group != null && mstDTO.barcode_group.Count > 0)
                    {
                        foreach (BarcodeDTO bg in mstDTO.barcode_group)
                        {
                            t_im_sheet_barcode_qty barcodeQtyEntity = new t_im_sheet_barcode_qty()
                            {
                                item_no = mstDTO.item_no,
                                item_barcode = bg.item_barcode,
                                line_no = 0,
                                qty = bg.qty,
                                sheet_no = master.sheet_no,
                                trans_no = master.trans_no
                            };
                            masterBarcodes.Add(barcodeQtyEntity);
                        }
                    }

                    // The change lists are optional. A null input stays null instead of becoming
                    // an empty list, so later steps must accept null.
                    List<t_im_comb_split_detail> addedDetails = null == addedDetDTOs ? null : addedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    List<t_im_comb_split_detail> deletedDetails = null == deletedDetDTOs ? null : deletedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    List<t_im_comb_split_detail> updatedDetails = null == updatedDetDTOs ? null : updatedDetDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();
                    // Unlike the insert path, update validation runs before the transaction opens
                    // and before the before-hook.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, addedDetails, updatedDetails, deletedDetails, ref err, null))
                    { return null; }
                    using (var transaction = Repository.Database.BeginTransaction())
                    {
                        try
                        {
                            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
                            // The full detail list and the added, deleted and updated lists are
                            // passed together, along with the combined barcode rows.
                            if (!SaveUpdate(master, details, addedDetails, deletedDetails, updatedDetails, masterBarcodes, operId, branchNo, ref err)) { return null; }
                            if (!AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err)) { return null; }
                            transaction.Commit();
                        }
                        catch (Exception ex)
                        {
                            transaction.Rollback();
                            throw ex;
                        }
                    }
                    DealUpdateReturnMasterDTO(mstDTO, master, operId, operName, branchNo, branchName);
                }
                // The same mstDTO instance the caller passed in is returned after being filled.
                return mstDTO;
            }
            catch (System.Data.Entity.Core.OptimisticConcurrencyException)
            {
                // A concurrency conflict means another user changed the sheet after it was loaded,
                // and the user is asked to reopen it.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Every other exception, including one rethrown after a rollback, becomes a null
                // result with its message in err.
                err = ex.Message;
                return null;
            }
        }

    }
}
