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
        /// Saves a new or existing stock-count sheet in one transaction. Returns mstDTO with the
        /// saved values written back, or null with err set. For existing sheets, added, changed and
        /// removed lines are worked out from the stored lines.
        /// </summary>
        public virtual YPMasterDTO SaveSheet(YPMasterDTO mstDTO, List<YPDetailDTO> detDTOs, List<YPDetailDTO> addedDetDTOs, List<YPDetailDTO> deletedDetDTOs, List<YPDetailDTO> updatedDetDTOs, List<YPBarcodeQtyDTO> detBarcodeDTOs, string operId, string operName, string branchNo, string branchName, ref string err, FocusHelper focus = null)
        {
            #region check arguments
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
                // An empty sheet_no marks a new sheet, and CreateNewMaster supplies the sheet
                // number the details use.
                if (string.IsNullOrEmpty(mstDTO.sheet_no))
                {
                    #region 保存新单据
                    //(单头)从DTO转换为Entity并填充必要属性
                    var master = CreateNewMaster(mstDTO, operId, branchNo);

                    //(单身)从DTO转换为Entity并填充必要属性
                    var details = detDTOs.Select(d => CreateDetail(master.sheet_no, d)).ToList();

                    //(单身条码)从DTO转换为Entity并填充必要属性
                    List<t_im_sheet_barcode_qty> barcodeDetails = new List<t_im_sheet_barcode_qty>();
                    if (detBarcodeDTOs != null)
                    {
                        barcodeDetails = detBarcodeDTOs.Select(d => CreateBarcodeDetail(master,d)).ToList();
                    }

                    //1.1)保存前校验
                    if (!this.SheetValidator.ValidateBeforeNewSave(master, details, ref err, focus))
                    {
                        // Returning before Commit leaves the transaction uncommitted, and
                        // disposing it rolls the work back. The same holds for the returns inside
                        // the transactions below.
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
                            throw e;
                        }
                    }
                    #endregion

                    #region 处理新单回写信息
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
                    foreach (var det in details)
                    {//fill flow_id
                        // Lines are matched on item_no alone. If a stored item_no appears twice,
                        // the first match wins.
                        var temp = itemNos.FirstOrDefault(e => e.item_no == det.item_no);
                        if (temp != null)
                        {
                            // Stored lines keep their flow_id, so updates and removals address the
                            // existing rows. New lines keep whatever flow_id CreateDetail gave
                            // them.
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
                        // The removal entity carries only flow_id, sheet_no and item_no.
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

                return mstDTO;
            }
            catch (OptimisticConcurrencyException)
            {
                // An OptimisticConcurrencyException rethrown from the transaction block lands here
                // and becomes a message to reopen the sheet.
                err = "此单据已被其它用户修改，请重新打开！";
                return null;
            }
            catch (Exception ex)
            {
                // Every other failure is reported only through err together with a null result.
                err = ex.Message;
                return null;
            }
        }
        #endregion

        /// <summary>
        /// Builds a barcode quantity row for the sheet, always with line_no 0.
        /// </summary>
        protected virtual t_im_sheet_barcode_qty CreateBarcodeDetail(t_im_checkrecord_master master, YPBarcodeQtyDTO barcodeQtyDTo)
        {
            t_im_sheet_barcode_qty barcodeEntity = new t_im_sheet_barcode_qty()
            {
                item_barcode = barcodeQtyDTo.item_barcode,
                item_no = barcodeQtyDTo.item_no,
                qty = barcodeQtyDTo.qty,
                qty2 = barcodeQtyDTo.qty2,
                qty3 = barcodeQtyDTo.qty3,
                sheet_no = master.sheet_no,
                line_no=0,
                trans_no=master.trans_no ?? master.sheet_no.Substring(0,2)
            };
            return barcodeEntity;
        }

        /// <summary>
        /// Reads the stored lines of a sheet with only the fields needed to compare quantities.
        /// </summary>
        protected virtual List<YPItemQtyDetHelper> GetDetailsExistItemNos(string sheetNo)
        {
            var sql = @"select flow_id,item_no,c_qty,f_qty,m_qty from t_im_checkrecord_detail where sheet_no=@sheet_no";
            // A null sheet number is sent as an empty string, since a parameter with a null Value
            // is not sent at all.
            var details = this.Repository.Database.SqlQuery<YPItemQtyDetHelper>(sql, new SqlParameter("@sheet_no", sheetNo ?? string.Empty)).ToList();
            return details;
        }

        #region 重写保存方法
        /// <summary>
        /// Deletes, adds and updates lines, then replaces the barcode rows and updates the master.
        /// It runs inside the caller's transaction and returns true; failures surface as
        /// exceptions.
        /// </summary>
        protected virtual bool SaveUpdate(t_im_checkrecord_master master, List<t_im_checkrecord_detail> details, List<t_im_checkrecord_detail> addedDetails, List<t_im_checkrecord_detail> deletedDetails, List<t_im_checkrecord_detail> updatedDetails,List<t_im_sheet_barcode_qty> barcodeDetail, string operId, string branchNo, ref string err)
        {
            BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);

            if (deletedDetails != null && deletedDetails.Count > 0)
            {
                this.Repository.Remove<t_im_checkrecord_detail>(deletedDetails);
                this.Repository.Save();
            }

            if (addedDetails != null && addedDetails.Count > 0)
            {
                this.Repository.Add<t_im_checkrecord_detail>(addedDetails);
                this.Repository.Save();
            }

            if (updatedDetails != null && updatedDetails.Count > 0)
            {
                var detailProperties = GetDetailUpdateProperties();
                this.Repository.UpdateProperties<t_im_checkrecord_detail>(updatedDetails, detailProperties);
                this.Repository.Save();
            }

            // All barcode quantities of the sheet are deleted first and then rewritten from
            // barcodeDetail. With a null or empty list, the sheet ends up with no barcode rows.
            string sqlText = @"delete from t_im_sheet_barcode_qty where sheet_no=@sheet_no";
            var paras = new[] 
            {
                new SqlParameter("@sheet_no",SqlDbType.VarChar) { Value = master.sheet_no },
            };
            this.Repository.Database.ExecuteSqlCommand(sqlText, paras);

            if (barcodeDetail != null && barcodeDetail.Count > 0)
            {
                var batchCommandSqlList = new List<List<string>>();
                var batchCommandParaList = new List<List<SqlParameter>>();

                List<string> cmdSqlList = new List<string>();
                List<SqlParameter> parasList = new List<SqlParameter>();

                for (int r = 0; r < barcodeDetail.Count; r++)
                {
                    var det = barcodeDetail[r];
                    var cmdSql = GetInsertBarcodeSQL(r);
                    cmdSqlList.Add(cmdSql);
                    // The row index is part of each name, so no name repeats within a batch joined
                    // into one command.
                    parasList.Add(new SqlParameter("@sheet_no_" + r, det.sheet_no));
                    parasList.Add(new SqlParameter("@item_no_" + r, det.item_no));
                    parasList.Add(new SqlParameter("@item_barcode_" + r, det.item_barcode));
                    parasList.Add(new SqlParameter("@c_qty_" + r, det.qty));
                    parasList.Add(new SqlParameter("@f_qty_" + r, det.qty2));
                    parasList.Add(new SqlParameter("@m_qty_" + r, det.qty3));

                    // SQL Server accepts at most 2100 parameters per request. Each row adds 6, so
                    // a batch is cut once it reaches 2000. That happens after 334 rows, giving 334
                    // × 6 = 2004 parameters per full batch.
                    if (parasList.Count >= 2000)
                    {//一批次2100个arameter limit ,采用2000上限避免超过2100
                        // ADO.NET does not send a parameter whose Value is null, so nulls become
                        // DBNull.Value and are written as SQL NULL.
                        parasList.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                        var bkList = new List<string>();
                        var bkParasList = new List<SqlParameter>();
                        // The batch gets its own copies because cmdSqlList and parasList are
                        // cleared and reused for the next batch.
                        bkList.AddRange(cmdSqlList);
                        bkParasList.AddRange(parasList);
                        batchCommandSqlList.Add(bkList);
                        batchCommandParaList.Add(bkParasList);
                        cmdSqlList.Clear();
                        parasList.Clear();
                    }
                }
                // This flushes the last partial batch. When the row count is an exact multiple of
                // 334, nothing is left to flush.
                if (cmdSqlList.Count > 0)
                {
                    parasList.Where(e => e.Value == null).ToList().ForEach(e => e.Value = DBNull.Value);
                    var bkList = new List<string>();
                    var bkParasList = new List<SqlParameter>();
                    bkList.AddRange(cmdSqlList);
                    bkParasList.AddRange(parasList);
                    batchCommandSqlList.Add(bkList);
                    batchCommandParaList.Add(bkParasList);
                }
                for (int h = 0; h < batchCommandSqlList.Count; h++)
                {
                    var bcCmdSqlList = batchCommandSqlList[h];
                    var bcCmdParaList = batchCommandParaList[h];
                    // Each batch runs as one command, with its statements joined by ";".
                    var query = this.Repository.Database.ExecuteSqlCommand(string.Join(";", bcCmdSqlList), bcCmdParaList.ToArray());
                }
            }

            //更新单头
            var masterProperties = GetMasterUpdateProperties();
            // Only the properties from GetMasterUpdateProperties are written to the master.
            this.Repository.UpdateProperties<t_im_checkrecord_master>(master, masterProperties);

            this.Repository.Save();
            return true;
        }
        #endregion
    }
}
