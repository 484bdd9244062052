/*
 * Supplies this partial class's save and approval behaviour for sheets stored as t_pm_sheet_master
 * rows with t_pm_sheet_detail lines. Three overrides return property lists that name which columns
 * the base class writes on master update, detail update and master approval. The post-save hooks
 * for new and updated sheets first run CombineStaToComponent. That method looks up which of the
 * sheet's items have combine_sta "1" and, if any do, runs a stored procedure on the sheet number.
 * Control then passes to the base hook.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class PIAppService : PurchaseBusinessAppService<PIMasterDTO, PIDetailDTO, PIOrderDTO, PIItemDTO, BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Master columns the base update writes when an existing sheet is saved; any property not
        /// listed here is not part of the update set.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> expressionList = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            expressionList.Add(e => e.branch_no);          
            expressionList.Add(e => e.memo);          
            expressionList.Add(e => e.modified_date);
            expressionList.Add(e => e.modified_id);
            expressionList.Add(e => e.order_man);
            expressionList.Add(e => e.sheet_amt);
            expressionList.Add(e => e.supcust_no);
            expressionList.Add(e => e.pay_date);
            expressionList.Add(e => e.work_date);
            expressionList.Add(e => e.sheet_amt);
            expressionList.Add(e => e.voucher_no);
            expressionList.Add(e => e.sale_way);
            return expressionList;
        }

        /// <summary>
        /// Detail columns written when an existing detail row is updated; row_id and sheet_no are
        /// included along with the quantity, price, amount and date fields.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>> expressionList = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_detail, object>>>();
            expressionList.Add(e => e.item_no);            
            expressionList.Add(e => e.large_qty);           
            expressionList.Add(e => e.memo);           
            expressionList.Add(e => e.order_qty);
            expressionList.Add(e => e.orgi_price);
            expressionList.Add(e => e.produce_date);
            expressionList.Add(e => e.real_qty);
            expressionList.Add(e => e.row_id);
            expressionList.Add(e => e.sale_price);
            expressionList.Add(e => e.send_qty);
            expressionList.Add(e => e.sheet_no);
            expressionList.Add(e => e.sub_amt);
            expressionList.Add(e => e.tax);
            expressionList.Add(e => e.valid_price);       
            expressionList.Add(e => e.valid_date);
            expressionList.Add(e => e.produce_date);
            expressionList.Add(e => e.item_barcode);

            return expressionList;
        }

        /// <summary>
        /// The combine check runs before the base post-save logic, so a false result skips the base
        /// hook entirely.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //检查捆绑商品，如果存在则转化入库
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        /// <summary>
        /// Only the full details list is passed to the combine check; the added, deleted and
        /// updated subsets go to the base hook alone.
        /// </summary>
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //检查捆绑商品，如果存在则转化入库
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }

            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// Always returns true when no exception is thrown, so callers proceed to the base hook
        /// either way. On a match it also overwrites msg with a notice naming the matched items.
        /// For example, with details for items A and B where only B has combine_sta "1", the
        /// message lists B and the procedure runs once. With empty details the Contains filter
        /// matches nothing and no procedure call is made.
        /// </summary>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string msg)
        {
            //检查捆绑商品，如果存在则转化入库
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            //只取出捆绑商品
            var queryItemInfo = from i in Repository.t_bd_item_info
                                where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                                select i.item_no;

            List<string> combineItemLst = null;
            combineItemLst = queryItemInfo.ToList();
            // The procedure is called only when at least one flagged item appears on the sheet.
            if (combineItemLst != null && combineItemLst.Count > 0)
            {
                string combineItemNos = string.Join(",", combineItemLst.ToArray());
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品入库!", combineItemNos);

                System.Data.SqlClient.SqlParameter[] parameters = {
                new System.Data.SqlClient.SqlParameter("@sheet_no",System.Data.SqlDbType.VarChar,20)};
                // The sheet number is trimmed before being bound to the 20-character VarChar
                // parameter the procedure call expects.
                parameters[0].Value = master.sheet_no.Trim();
                Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", parameters);
                return true;
            }

            return true;
        }

        /// <summary>
        /// Columns written when a sheet is approved: the approval flag, the confirming person and
        /// the work date.
        /// </summary>
        protected override List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>> expressionList = new List<System.Linq.Expressions.Expression<Func<t_pm_sheet_master, object>>>();
            expressionList.Add(e => e.approve_flag);
            expressionList.Add(e => e.confirm_man);
            expressionList.Add(e => e.work_date);
            return expressionList;
        }
    }
}
