using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直调出库审核后的快速调入：按出库单生成调入单并直接审核
    /// </summary>
    public partial class DOAppService : BaseFSBusinessAppService<DOMasterDTO, DODetailDTO, DOOrderDTO, DOItemDTO, BaseBarcodeQtyDTO, t_im_sheet_master, t_im_sheet_detail>
    {
        /// <summary>
        /// 由出库单生成调入单(带子码明细)并保存，保存成功后审核；error 追加快速收货的提示
        /// </summary>
        private void DealQuickDI(t_im_sheet_master master, List<t_im_sheet_detail> details, string operId, string branchNo, ref string error)
        {
            var qMaster = CreateQuickDIMaster(master, operId);
            var qDetails = CreateQuickDIDetail(qMaster, details);
            var qDetailBarcodeQty = CreateQuickDIItemBarcodeDetail(qMaster);
            qMaster.sheet_amt = qDetails.Sum(s => s.sub_amt);
            if (!SaveNew(qMaster, qDetails, qDetailBarcodeQty, operId, branchNo, ref error))
            {
                return;
            }
            Repository.UpdateProperties(CreateQuickApproveDIMaster(qMaster, operId), GetDIMasterApproveProperties());
            Repository.Save();
            string notice = "机构[" + qMaster.d_branch_no + "]已进行快速审核收货处理,单号为[" + qMaster.sheet_no + "]！";
            error = string.IsNullOrEmpty(error) ? notice : error + "," + notice;
        }

        /// <summary>
        /// 出库单(调入单的 voucher_no)的子码明细，改记到调入单下
        /// </summary>
        private List<t_im_sheet_barcode_qty> CreateQuickDIItemBarcodeDetail(t_im_sheet_master diMaster)
        {
            string doSheetNo = diMaster.voucher_no;
            var barcodes = Repository.t_im_sheet_barcode_qty.AsNoTracking().Where(p => p.sheet_no == doSheetNo).ToList();
            barcodes.ForEach(b => b.sheet_no = diMaster.sheet_no);
            return barcodes;
        }

        /// <summary>
        /// 快速调入单审核时写的列
        /// </summary>
        protected List<Expression<Func<t_im_sheet_master, object>>> GetDIMasterApproveProperties()
        {
            return new List<Expression<Func<t_im_sheet_master, object>>> { e => e.approve_flag, e => e.confirm_man, e => e.work_date };
        }
    }
}
