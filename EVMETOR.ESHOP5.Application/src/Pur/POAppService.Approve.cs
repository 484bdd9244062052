/*
 * Customizes purchase-order sheet handling in a generic purchase service by choosing which master
 * and detail columns are written on update, approve and stop, and by hooking the save and approve
 * steps. After a new or updated save, and before approval, CombineStaToComponent looks for detail
 * items flagged combine_sta "1". If any are found, it runs dbo.pr_pm_combitem for the whole sheet.
 * Before approval, rows with zero real and send quantity are dropped, and the sheet is revalidated
 * and resaved before conversion and base approval. Price lookups take their supplier or branch key
 * from the query dictionary.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Common;
using System.Transactions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;


namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class POAppService : PurchaseBusinessAppService<POMasterDTO,PODetailDTO,POOrderDTO,POItemDTO,BaseBarcodeQtyDTO, t_pm_sheet_master, t_pm_sheet_detail>
    {
        /// <summary>
        /// Column selectors handed to the base class for writing detail rows on update saves.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_detail, object>>> GetDetailUpdateProperties()
        {
            List<Expression<Func<t_pm_sheet_detail, object>>> list = new List<Expression<Func<t_pm_sheet_detail, object>>>();
            list.Add(e => e.item_no);
            list.Add(e => e.large_qty);
            list.Add(e => e.memo);
            list.Add(e => e.order_qty);
            list.Add(e => e.orgi_price);
            list.Add(e => e.produce_date);
            list.Add(e => e.real_qty);
            list.Add(e => e.row_id);
            list.Add(e => e.sale_price);
            list.Add(e => e.send_qty);
            list.Add(e => e.sheet_no);
            list.Add(e => e.sub_amt);
            list.Add(e => e.tax);
            list.Add(e => e.valid_price);

            return list;
        }
        /// <summary>
        /// Conversion runs first, and base post-save logic runs only if it reports success.
        /// </summary>
        protected override bool AfterNewSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            //处理捆绑商品转换成成分商品
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterNewSave(master, details, operId, branchNo, ref err);
        }
        protected override bool AfterUpdateSave(t_pm_sheet_master master, List<t_pm_sheet_detail> details, List<t_pm_sheet_detail> addedDetails, List<t_pm_sheet_detail> deletedDetails, List<t_pm_sheet_detail> updatedDetails, string operId, string branchNo, ref string err)
        {
            //处理捆绑商品转换成成分商品
            if (!CombineStaToComponent(master, details, ref err))
            {
                return false;
            }
            return base.AfterUpdateSave(master, details, addedDetails, deletedDetails, updatedDetails, operId, branchNo, ref err);
        }
        /// <summary>
        /// 处理捆绑商品转换成成分商品
        /// </summary>
        private bool CombineStaToComponent(t_pm_sheet_master master, List<t_pm_sheet_detail> details, ref string msg)
        {
            // Item numbers feed a Contains filter, so the item-info lookup is one query for all
            // rows. For example, if the rows hold items A and B and only B has combine_sta "1",
            // combineItemNos is [B].
            List<string> itemNos = details.Select(e => e.item_no).ToList();
            var query = Repository.t_bd_item_info.Where(i => i.combine_sta == "1" && itemNos.Contains(i.item_no)).Select(i => i.item_no);
            List<string> combineItemNos = query.ToList();
            if (combineItemNos != null && combineItemNos.Count > 0)
            {
                //存在捆绑商品,需将捆绑商品转换成成分商品,显示提示信息,方便业务员查看改订单
                string combineItems = string.Join(",", combineItemNos.ToArray());
                // err receives this notice even though the method still returns true, so a
                // successful save can carry a message back to the caller.
                msg = string.Format("商品【{0}】是捆绑商品，将被转换成成分商品!", combineItems);
                SqlParameter[] paras = { 
                                       new SqlParameter("@sheet_no", SqlDbType.VarChar, 20),
                                 };
                // The sheet number is trimmed to fit the VarChar(20) parameter, and the procedure
                // is called once per sheet, not once per bundled item.
                paras[0].Value = master.sheet_no.Trim();
                int rowAffected = Repository.Database.ExecuteSqlCommand("exec dbo.pr_pm_combitem @sheet_no", paras);
            }
            return true;
        }
        /// <summary>
        /// On approval, only the approval flag, the confirming operator and the work date are
        /// written to the master.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterApproveProperties()
        {
            List<Expression<Func<t_pm_sheet_master, object>>> list = new List<Expression<Func<t_pm_sheet_master, object>>>();
            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            return list;
        }
        protected override bool BeforeApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            try
            {
                // Rows with both real_qty and send_qty at 0 are pruned from the caller's list in
                // place. For example, with three rows of which one is 0/0, two remain and one is
                // saved as deleted.
                List<t_pm_sheet_detail> deleteDetails = details.Where(x => x.real_qty == 0 && x.send_qty == 0).ToList();
                if(deleteDetails!=null  && deleteDetails.Count>0)
                {
                    foreach (t_pm_sheet_detail x in deleteDetails)
                    {
                        details.Remove(x);                        
                    }
                    // If every row was pruned, approval fails instead of approving an empty sheet.
                    if (details.Count <= 0)
                    {
                        err = "明细商品数量为0,请录入!";
                        return false;
                    }

                    if (!SheetValidator.ValidateBeforeUpdateSave(master, details, null, null, deleteDetails, ref err))
                    {
                        return false;
                    }
                    // The pruned sheet is persisted before conversion, so the stored procedure
                    // works on the saved rows.
                    if (!SaveUpdate(master, details, null, deleteDetails, null, operId, branchNo, ref err))
                    {
                        return false;
                    }
                }
                // Conversion runs whether or not any rows were pruned.
                if (!CombineStaToComponent(master,details,ref err))
                {
                    return false;
                }
                return base.BeforeApprove(master, details, operId, branchNo, ref err);
            }
            catch (Exception ex)
            {
                // Any exception from validation, saving or the procedure becomes an error message
                // and a false result rather than propagating.
                err = ex.Message;
                return false;
            }
        }
        protected override bool AfterApprove(t_pm_sheet_master master, List<t_pm_sheet_detail> details, string operId, string branchNo, ref string err)
        {
            return base.AfterApprove(master, details, operId, branchNo, ref err);
        }
        /// <summary>
        /// Columns written when an order is stopped: status, modification stamp and memo.
        /// </summary>
        protected override List<Expression<Func<t_pm_sheet_master, object>>> GetMasterStopProperties()
        {
            List<Expression<Func<t_pm_sheet_master, object>>> list = new List<Expression<Func<t_pm_sheet_master, object>>>();

            list.Add(e => e.order_status);
            list.Add(e => e.modified_date);
            list.Add(e => e.modified_id);
            list.Add(e => e.memo);

            return list;
        }
        protected override POMasterDTO GetMasterDTO(t_pm_sheet_master master)
        {
            // Returns an empty DTO, and nothing is copied from master.
            POMasterDTO dto = new POMasterDTO();
            return dto;
        }
        public override List<t_pm_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            // Exact match on the sheet number, with rows ordered by row_id.
            List<t_pm_sheet_detail> list = Repository.t_pm_sheet_detail.Where(p => p.sheet_no == sheetNo).OrderBy(t => t.row_id).ToList();
            return list;
        }

        public List<PriceDTO> GetValidPurchasePrice(string branchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // queryParams must contain "supplyNo", or indexing throws, and a non-string value
            // fails the cast at runtime.
            string supNo = (string)(dynamic)queryParams["supplyNo"];            
            List<PriceDTO> priceList = GetValidPrice(branchNo, supNo, itemNos);
            return priceList;
        }

        public List<PriceDTO> GetSchemePrice(string toBranchNo, string fromBranchNo, Dictionary<string, object> queryParams, List<string> itemNos)
        {
            // The login branch from the query dictionary is passed as the price organization, and
            // itemNos moves to the first argument of the base overload.
            string priceOrgNo = (string)(dynamic)queryParams["loginBranchNo"];            
            List<PriceDTO> priceList = base.GetSchemePrice(itemNos, toBranchNo, fromBranchNo, priceOrgNo);
            return priceList;
        }
    }
}
