/*
 * Plugs sheet-specific steps into the base class's save workflow for a sheet master and its detail
 * rows. Before a new or updated sheet is saved, each detail's sub_amt is recomputed from
 * valid_price and real_qty. Two property lists say which master and detail columns an update
 * writes. The after-save hooks return the base result unchanged. A private helper finds detail
 * items flagged as combined and runs the stored procedure pr_pm_combitem for the sheet inside a
 * transaction.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Stm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Domain.Stm.Implement;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class IOAppService : BaseFSBusinessAppService<IOMasterDTO, IODetailDTO, IOOrderDTO, IOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        #region TEMPLE METHOD

        /// <summary>
        /// Null price or quantity counts as zero, so valid_price 2.5 with real_qty 4 gives sub_amt
        /// 10, while a null real_qty gives 0.
        /// </summary>
        protected override void BeforeNewSave(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo)
        {
            foreach (t_im_sheet_detail detail in details)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            // The base hook runs after the amounts are set, so it sees the computed sub_amt
            // values.
            base.BeforeNewSave(master, details, operId, branchNo);
        }

        /// <summary>
        /// Recomputes sub_amt on the full detail list and on the added and updated lists; deleted
        /// rows are left untouched.
        /// </summary>
        protected override void BeforeUpdateSave
            (t_im_sheet_master master, List<t_im_sheet_detail> details,
            List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails,
            string operId, string branchNo)
        {
            // Null added or updated lists become empty lists, so the loops below cannot throw and
            // the base hook gets empty lists instead of null; deletedDetails is passed on as
            // received.
            if (addedDetails == null)
                addedDetails = new List<t_im_sheet_detail>();
            if (updatedDetails == null)
                updatedDetails = new List<t_im_sheet_detail>();
            foreach (t_im_sheet_detail detail in details)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            foreach (t_im_sheet_detail detail in addedDetails)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            foreach (t_im_sheet_detail detail in updatedDetails)
                detail.sub_amt = detail.valid_price.GetValueOrDefault() * detail.real_qty.GetValueOrDefault();
            base.BeforeUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo);
        }

        /// <summary>
        /// Only these master columns are written when an existing sheet is updated; any column not
        /// listed keeps its stored value.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_master, object>>> GetMasterUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_master, object>>> properties
                = new List<Expression<Func<t_im_sheet_master, object>>>();
            properties.Add(e => e.branch_no);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_man);
            properties.Add(e => e.sheet_amt); ;
            properties.Add(e => e.supcust_no);
            properties.Add(e => e.pay_date); 
            properties.Add(e => e.work_date); 
            properties.Add(e => e.sheet_amt);
            properties.Add(e => e.voucher_no);
            properties.Add(e => e.sale_way);
            properties.Add(e => e.d_branch_no);
            return properties;
        }

        /// <summary>
        /// sub_amt is listed so the amount recomputed in BeforeUpdateSave is saved along with the
        /// other detail columns.
        /// </summary>
        protected override List<Expression<Func<t_im_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_im_sheet_detail, object>>> properties
                = new List<Expression<Func<t_im_sheet_detail, object>>>();
            properties.Add(e => e.item_no);
            properties.Add(e => e.large_qty);
            properties.Add(e => e.memo);
            properties.Add(e => e.order_qty);
            properties.Add(e => e.orgi_price);
            properties.Add(e => e.produce_date);
            properties.Add(e => e.real_qty);
            properties.Add(e => e.sale_price);
            properties.Add(e => e.sheet_no);
            properties.Add(e => e.sub_amt);
            properties.Add(e => e.valid_date);
            properties.Add(e => e.tax);
            properties.Add(e => e.item_barcode);
            properties.Add(e => e.valid_price);

            return properties;
        }
        #endregion TEMPLE METHOD

        #region 扩展虚方法
        /// <summary>
        /// Adds no sheet-specific work; the result and any message in err come from the base class.
        /// </summary>
        protected override bool AfterNewSave(t_im_sheet_master master,
             List<t_im_sheet_detail> details,
             string operId, string branchNo, ref string err)
        {
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }

        protected override bool AfterUpdateSave(t_im_sheet_master master, List<t_im_sheet_detail> details, List<t_im_sheet_detail> addedDetails, List<t_im_sheet_detail> deletedDetails, List<t_im_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }

        /// <summary>
        /// 条码捆绑商品转成商品成份
        /// </summary>
        /// <param name="master"></param>
        /// <param name="details"></param>
        /// <param name="err"></param>
        /// <returns></returns>
        private bool CombineStaToComponent(t_im_sheet_master master, List<t_im_sheet_detail> details, ref string err)
        {
            // Item numbers from every detail row are matched against t_bd_item_info, and only rows
            // with combine_sta "1" are kept.
            var itemNos = details.Select(e => e.item_no).ToList();
            var query = from i in this.Repository.t_bd_item_info
                        where i.combine_sta == "1" && itemNos.Contains(i.item_no)
                        select i;
            var combinedItems = query.ToList();
            // When no detail item is flagged, no procedure runs and the method reaches the final
            // return true.
            if (combinedItems != null && combinedItems.Count > 0)
            {
                // Builds a comma-separated list whose trailing comma is trimmed, so items A1 and
                // B2 give "A1,B2" in the message.
                string combineItemNos = "";
                foreach (var combinedItem in combinedItems)
                {
                    combineItemNos += combinedItem.item_no + ",";
                }
                if (!string.IsNullOrEmpty(combineItemNos))
                {
                    // err is set before the procedure runs, so it still holds this notice when the
                    // method returns true.
                    err = string.Format("商品[{0}]是捆绑商品，将被转换成成分商品!", combineItemNos.Trim(','));

                }

                // The transaction wraps the procedure call, so a failure can be rolled back before
                // returning false.
                var trans = this.Repository.Database.BeginTransaction();
                try
                {
                    // sheet_no is trimmed and passed as VarChar(20) to the procedure.
                    SqlParameter[] paras = new SqlParameter[]{
                       new SqlParameter( "@sheet_no", SqlDbType.VarChar,20){Value =master.sheet_no.Trim()}
                    };
                    this.Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", paras);

                    trans.Commit();
                    return true;
                }
                catch (SqlException se)
                {
                    // Only an error raised by pr_pm_combitem with state 1 is handled here: the
                    // server message plus a prompt to set it up and save again goes into err, then
                    // rollback and false. Other SqlExceptions are not rethrown, and control
                    // reaches the final return true.
                    if (se.Procedure.Equals("pr_pm_combitem") && se.State == 1)
                    {
                        err = se.Message +"请设置后重新保存!" ;
                        trans.Rollback();
                        return false;
                    }
                }
                catch (Exception e)
                {
                    // Any non-SQL exception puts its message in err, rolls back and returns false.
                    err = e.Message;
                    trans.Rollback();
                    return false;
                }
                finally
                {
                    // Runs on every path, including the early returns.
                    trans.Dispose();
                }
                
            }
            return true;
        }

        #endregion
    }
}
