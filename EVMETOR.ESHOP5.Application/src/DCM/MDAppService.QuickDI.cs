/*
 * Creates, saves and immediately approves a quick receiving sheet, then adds a message about it to
 * the caller's error text. DealQuickDI builds a new master and details, copies barcode-quantity
 * rows from the sheet named by the master's voucher_no, and saves everything through SaveNew. Only
 * if that save succeeds does it write the approval fields as a partial update. The other members
 * fill reference-info DTOs with prices and stock from query parameters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

using EVMETOR.ESHOP5.Entity;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Common.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Common.Implement;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public partial class MDAppService : BaseFSBusinessAppService<MDMasterDTO, MDDetailDTO, MDOrderDTO, MDItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {

        #region 生成快速配货d单和审核
        
        /// <summary>
        /// Builds a separate master holding only the key fields, time_stamp and the approval
        /// values, so the partial update at the caller changes approve_flag, confirm_man and
        /// work_date and nothing else.
        /// </summary>
        private t_im_sheet_master CreateQuickApproveDIMaster(t_im_sheet_master master,string operId)
        {
            t_im_sheet_master qMaster = new t_im_sheet_master();

            #region copy

            qMaster.sheet_no = master.sheet_no;
            qMaster.branch_no = master.branch_no;
            qMaster.d_branch_no = master.d_branch_no;
            qMaster.order_man = master.order_man;
            qMaster.time_stamp = master.time_stamp;
           
            #endregion

            qMaster.confirm_man = operId;
            qMaster.work_date = DateTime.Now;
            qMaster.approve_flag = ApproveFlag.Approved;

            return qMaster;
        }

        /// <summary>
        /// Lists the columns that the partial update writes; it has to stay in step with the fields
        /// CreateQuickApproveDIMaster sets, or an approval value would be dropped.
        /// </summary>
        protected List<Expression<Func<t_im_sheet_master, object>>> GetDIMasterApproveProperties()
        {
            var list = new List<Expression<Func<t_im_sheet_master, object>>>();

            list.Add(e => e.approve_flag);
            list.Add(e => e.confirm_man);
            list.Add(e => e.work_date);
            
            return list;
        }

        /// <summary>
        /// The ref error may already hold text on entry; this method either leaves it as SaveNew
        /// set it or appends the quick-approval notice.
        /// </summary>
        private void DealQuickDI(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo,  ref string error)
        {
            var sheetNo = master.sheet_no.Trim();        
            var qMaster = CreateQuickDIMaster(master,operId);
            var qDetails = CreateQuickDIDetail(qMaster, details); //填充detail数据
            var qMasterLst = new List<t_im_sheet_master>();
            qMasterLst.Add(qMaster);
            var qDetailBarcodeQty = CreateQuickDIItemBarcodeDetail(qMasterLst);  //条码明细
            // The sheet total is the sum of detail sub_amt, e.g. details of 10 and 5.5 give 15.5,
            // and no details give 0.
            qMaster.sheet_amt = qDetails.Sum(s => s.sub_amt);

            var isNewSuccess = SaveNew(qMaster, qDetails, qDetailBarcodeQty, operId, branchNo, ref error);

            // When the save fails, the sheet stays unapproved and no notice is added.
            if (!isNewSuccess)
            {
                return;
            }

            var qAppMaster = CreateQuickApproveDIMaster(qMaster,operId);
            var qAppProperties = GetDIMasterApproveProperties();

            Repository.UpdateProperties(qAppMaster, qAppProperties);
            Repository.Save();

            // An existing error is kept, and the notice is joined to it with a comma instead of
            // replacing it.
            if (string.IsNullOrEmpty(error))
            {
                error = "机构[" + qMaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + qMaster.sheet_no + "]！";
            }
            else
            {
                error += ",且机构[" + qMaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + qMaster.sheet_no + "]！";
            }
       }

        /// <summary>
        /// Reads only the first master, so an empty list throws on mList[0].
        /// </summary>
        private List<t_im_sheet_barcode_qty> CreateQuickDIItemBarcodeDetail(List<t_im_sheet_master> mList)
        {
            var detailLst = new List<t_im_sheet_barcode_qty>();
            var orgDOSheetNo = mList[0].voucher_no;
            var NewDISheetNo = mList[0].sheet_no;

            // Loads every barcode-quantity row of the voucher sheet; if it has none, the result is
            // empty.
            var branchSheetCountLst = Repository.t_im_sheet_barcode_qty.Where(p => p.sheet_no == orgDOSheetNo).ToList();
            branchSheetCountLst.ForEach(qse =>
            {
                // Each loaded row is copied, and the copy is renumbered to the new receiving sheet and returned.
                var newqse = CloneToNew(qse);
                newqse.sheet_no = NewDISheetNo;
                detailLst.Add(newqse);
            }
            );

            return detailLst;
        }

        #endregion

        /// <summary>
        /// Returns a blank DTO whatever master is passed.
        /// </summary>
        protected override MDMasterDTO GetMasterDTO(t_im_sheet_master master)
        {
            return new MDMasterDTO();
        }

        public override List<t_im_sheet_detail> GetDetailBySheetNo(string sheetNo)
        {
            return Repository.t_im_sheet_detail.Where(p => p.sheet_no == sheetNo).ToList();
        }

        /// <summary>
        /// A missing branchNo or dBranchNo key becomes an empty string before the price lookups.
        /// </summary>
        public override void UpdatePriceInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string dBranchNo = queryParams.ContainsKey("dBranchNo") ? Convert.ToString(queryParams["dBranchNo"]) : "";
            var priceInfos = GetSchemePrice(new List<string>() { obj.item_no },dBranchNo, branchNo, loginBranchNo);
            List<PriceDTO> listSchemePrice = getItemPriceBase(new List<string>() { obj.item_no }, loginBranchNo, "2");
            // Only the first returned price is used, and when a lookup returns nothing, the DTO
            // field keeps its old value.
            if (priceInfos.Any())
            {
                obj.scheme_price = priceInfos.First().price;
            }
            if (listSchemePrice.Any())
            {
                obj.sale_price = listSchemePrice.First().price;
            }
        }

        /// <summary>
        /// 更新库存
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="loginBranchNo"></param>
        /// <param name="queryParams"></param>
        public override void UpdateStockInfoForReferenceInfo(ReferenceInfoDTO obj, string loginBranchNo, Dictionary<string, object> queryParams)
        {
            string branchNo = queryParams.ContainsKey("branchNo") ? Convert.ToString(queryParams["branchNo"]) : "";
            string fromBranchNo = queryParams.ContainsKey("fromBranchNo") ? Convert.ToString(queryParams["fromBranchNo"]) : "";
            // stock_qty is the stock at branchNo, and other_stock is the stock at fromBranchNo,
            // each an empty string when its key is missing.
            obj.stock_qty = getBranchStockQty(obj.item_no, branchNo);
            obj.other_stock = getBranchStockQty(obj.item_no, fromBranchNo);
        }

    }
}
