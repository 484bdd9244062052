/*
 * Fills in item details and approves sheet masters for POS delivery orders, looking records up
 * through the inherited Repository. CompleteItemInfo copies tax, size and a large-package quantity
 * onto a detail DTO. CreateApproveMasterForPos marks a stored sheet as approved and returns it, or
 * returns null when no sheet matches; neither method saves anything itself.
 */
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.DCM;
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.DCM.Implement;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// pos收货单
    /// </summary>
    public class DOAppServiceForPos : DOAppService
    {
        private DOValidatorForPos _sheetVal = new DOValidatorForPos();

      
        /// <summary>
        /// 补全商品税率、规格、大包装数量
        /// </summary>
        public void CompleteItemInfo(DODetailDTO item)
        {
            var item_no = item.item_no;
            var h = Repository.t_bd_item_info.Find(item_no);
            // If the item number has no record, the DTO is left untouched.
            if (h == null)
            {
                return;
            }
            item.tax = h.purchase_tax;
            item.item_size = h.item_size;
            // Divides real quantity by purchase spec, treating a null or zero spec as 1; e.g.
            // real_qty 24 with spec 12 gives 2, and a null real_qty gives 0.
            item.large_qty = (item.real_qty ?? 0) / ((h.purchase_spec ?? 0) == 0 && (h.purchase_spec ?? 0) == 0 ? 1 : h.purchase_spec ?? 1);
            item.product_area = item.product_area;
        }

        /// <summary>
        ///  POS 单据生成 t_im_sheet_master 对象
        ///  因为pos 数据需要过账，所以应审核为调整成功
        /// </summary>
        /// <param name="master">明细单据dto</param>
        public t_im_sheet_master CreateApproveMasterForPos(DOMasterDTO master)
        {
            var sheet_no = string.Empty;
            if (master != null)
            {
                sheet_no = master.sheet_no;
            }
            // Only the returned entity is changed here, so the caller must persist it.
            var h = Repository.t_im_sheet_master.Find(sheet_no);
            if (h != null)
            {
                h.confirm_man = master.confirm_man;
                h.work_date = DateTime.Now; //审核日期
                h.approve_flag = Domain.Core.ApproveFlag.Approved; //审核成功
                h.voucher_no = string.Empty;
            }
            return h;
        }
    }
}
