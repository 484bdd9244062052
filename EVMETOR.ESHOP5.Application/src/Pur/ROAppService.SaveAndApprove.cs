/*
 * Adapts a shared purchase-sheet service to purchase return sheets kept in t_pm_sheet_master and
 * t_pm_sheet_detail. The column lists below limit which fields an edit or an approval writes back.
 * After a new or updated sheet is saved, CombineStaToComponent runs before the base hook, so any
 * bundled item lines are handed to a stored procedure first. Before approval, BeforeApprove drops
 * detail rows with no quantity, saves that change, and only then calls the base check. Export file
 * names come from the base methods with a fixed prefix added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购退货单应用服务类
    /// </summary>
    public partial class ROAppService : PurchaseBusinessAppService<
                                                              ROMasterDTO,
                                                              RODetailDTO,
                                                              ROOrderDTO,
                                                              ROItemDTO,
                                                              BaseBarcodeQtyDTO,
                                                              t_pm_sheet_master,
                                                              t_pm_sheet_detail
                                                              >
    {
        #region 重载基类方法

        /// <summary>
        /// 获取单据主表更新属性
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            // Only the master columns listed here are written when an existing sheet is edited;
            // any column not listed keeps its stored value.
            List<Expression<Func<t_pm_sheet_master, object>>> lstUpdateProperties = new List<Expression<Func<t_pm_sheet_master, object>>>();
            lstUpdateProperties.Add(e => e.branch_no);
            lstUpdateProperties.Add(e => e.memo);
            lstUpdateProperties.Add(e => e.modified_date);
            lstUpdateProperties.Add(e => e.modified_id);          
            lstUpdateProperties.Add(e => e.order_man);     
            lstUpdateProperties.Add(e => e.sheet_amt);
            lstUpdateProperties.Add(e => e.supcust_no);
            lstUpdateProperties.Add(e => e.pay_date);
            lstUpdateProperties.Add(e => e.work_date);
            lstUpdateProperties.Add(e => e.sheet_amt);
            lstUpdateProperties.Add(e => e.voucher_no);
            lstUpdateProperties.Add(e => e.sale_way);
            return lstUpdateProperties;
        }

        /// <summary>
        /// 获取单据明细表更新属性，各字段对应的含义见字段字典说明
        /// </summary>
        /// <returns></returns>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            // Detail columns written for each row on an edited sheet; a changed detail field that
            // is missing from this list is not persisted.
            List<Expression<Func<t_pm_sheet_detail, object>>> lstUpdateProperties = new List<Expression<Func<t_pm_sheet_detail, object>>>();
            lstUpdateProperties.Add(e => e.item_no);
            lstUpdateProperties.Add(e => e.large_qty);
            lstUpdateProperties.Add(e => e.memo);
            lstUpdateProperties.Add(e => e.order_qty);
            lstUpdateProperties.Add(e => e.orgi_price);
            lstUpdateProperties.Add(e => e.produce_date);
            lstUpdateProperties.Add(e => e.real_qty);
            lstUpdateProperties.Add(e => e.row_id);
            lstUpdateProperties.Add(e => e.sale_price);
            lstUpdateProperties.Add(e => e.send_qty);
            lstUpdateProperties.Add(e => e.sheet_no);
            lstUpdateProperties.Add(e => e.sub_amt);
            lstUpdateProperties.Add(e => e.tax);
            lstUpdateProperties.Add(e => e.valid_price);
            lstUpdateProperties.Add(e => e.valid_date);
            lstUpdateProperties.Add(e => e.produce_date);
            lstUpdateProperties.Add(e => e.item_barcode);
            return lstUpdateProperties;
        }

        /// <summary>
        /// Runs the bundled-item conversion before the base post-save step, so a false result skips
        /// the base step entirely.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //针对采购因有成分商品的转换
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }            
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Works like AfterNewSave and checks the full current details list, not only the added or
        /// updated rows.
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //针对采购因有成分商品的转换
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 采购因有成分商品的转换
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string err)
        {
            // Every item number on the sheet is gathered, and the query below keeps only those
            // whose item record has combine_sta equal to "1".
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            IQueryable<string> iQueryableStrings = from i in Repository.t_bd_item_info
                                                   where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                                   select i.item_no;
            // Any exception from this query or from the stored procedure call below is not caught
            // here and reaches the save hook's caller.
            List<string> querybine_sta1s = iQueryableStrings.ToList();
            if (querybine_sta1s != null && querybine_sta1s.Count > 0)
            {
                string itemNo = "";
                // Builds a comma-separated list, for example items A and B give "A,B," and the
                // trailing comma is then trimmed to "A,B".
                foreach (string noStr in querybine_sta1s)
                {
                    itemNo += noStr + ",";
                }
                if (!string.IsNullOrEmpty(itemNo))
                {
                    // err carries a notice that the bundled items will be converted to their
                    // components, even though the method still returns true.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品出库!", itemNo.Trim(','));
                }
                // The sheet number is trimmed and sent as a VarChar(20) parameter to
                // dbo.pr_pm_combitem, which is run once for the whole sheet.
                SqlParameter[] parameters = new SqlParameter[] { new SqlParameter("@sheet_no", SqlDbType.VarChar, 20) };
                parameters[0].Value = master.sheet_no.Trim();
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parameters);
                return true;
            }
            // With no bundled items, no procedure is run and err is left as it was.
            return true;
        }

        /// <summary>
        /// Approval writes only these three master columns: approve_flag, confirm_man and
        /// work_date.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_pm_sheet_master, object>>> lstUpdateProperties = new List<Expression<Func<t_pm_sheet_master, object>>>();
            lstUpdateProperties.Add(e => e.approve_flag);
            lstUpdateProperties.Add(e => e.confirm_man);
            lstUpdateProperties.Add(e => e.work_date);
            return lstUpdateProperties;
        }

        /// <summary>
        /// 审核之前
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // Any exception in the pruning, validation, save or base check becomes err with its
            // message and a false result.
            try
            {
                // A row counts as empty only when real_qty and send_qty are both 0; a row with
                // either one nonzero is kept.
                List<t_pm_sheet_detail> deleteDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if (deleteDetails != null && deleteDetails.Count > 0)
                {
                    // deleteDetails is a separate list from ToList, so removing items from details
                    // inside this loop does not break the enumeration.
                    foreach (t_pm_sheet_detail detail in deleteDetails)
                    {
                        details.Remove(detail);
                    }
                    // Example: a sheet with three rows, all of them empty, has nothing left and
                    // cannot be approved; if only one row was empty, two remain and approval goes
                    // on.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    // The removed rows are validated and then saved as deletions, so the database
                    // matches the trimmed list before the base approval check runs.
                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteDetails, ref err, null))
                    {
                        return false;
                    }
                    if (!SaveUpdate(master, details, null, deleteDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // The caller's details list has already been changed in place and now holds only
                // the remaining rows.
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception e)
            {
                err = e.Message;
                return false;
            }
        }


        /// <summary>
        /// 审核之后
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            // No extra post-approval work is added here; the base behaviour runs unchanged.
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }

        #endregion

        #region 重写导出文件名

        /// <summary>
        /// 根据单据号获取单据明细
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Matches sheet_no exactly, without trimming, and gives an empty list when no rows
            // match.
            return (from p in Repository.t_pm_sheet_detail where p.sheet_no == sheetNo select p).ToList();
        }

        /// <summary>
        /// 根据单据号生成单据明细文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemDetailsExportFileName(string sheetNo)
        {
            // The purchase-return prefix goes before the base name; for example, a base name N
            // becomes "采购退货N".
            string fileName = base.GenerateItemDetailsExportFileName(sheetNo);
            fileName = "采购退货" + fileName;
            return fileName;
        }


        /// <summary>
        /// 生成单据商品明细条目分割文件名
        /// </summary>
        /// <param name="sheetNo"></param>
        /// <returns></returns>
        public override string GenerateItemNoExportFileName(string sheetNo)
        {
            // Uses the same prefix as the item-details export, so both exported files for a sheet
            // start with "采购退货".
            string fileName = base.GenerateItemNoExportFileName(sheetNo);
            fileName = "采购退货" + fileName;
            return fileName;
        }


        #endregion
    }
}
