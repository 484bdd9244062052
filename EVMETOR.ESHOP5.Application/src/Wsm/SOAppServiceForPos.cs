/*
 * Fills a sales detail line's tax, size, origin and large-unit quantity from the item master
 * record, and prepares a sales sheet master for approval by stamping the confirmer, the current
 * time and the approved flag. Both methods read through the base repository, and neither saves
 * changes itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppServiceForPos : SOAppService
    {
        
        /// <summary>
        /// 补充完整Item信息
        /// </summary>
        /// <param name="item"></param>
        public void CompleteItemInfo(SODetailDTO item)
        {
            //商品资料信息
            string itemNo = item.item_no;
            var itemInfo = base.Repository.t_bd_item_info.Find(itemNo);
            if (itemInfo != null)
            {
                //进项（采购）税
                item.tax = itemInfo.purchase_tax;
                //规格
                item.item_size = itemInfo.item_size;
                // The divisor is purchase_spec, falling back to 1 when it is zero or null, so the
                // division never divides by zero; a null real_qty counts as 0. Example: real_qty
                // 24 with purchase_spec 12 gives large_qty 2, and with purchase_spec 0 gives 24.
                item.large_qty = (item.real_qty ?? 0)/((itemInfo.purchase_spec == 0 && itemInfo.purchase_spec != null ? 1 : itemInfo.purchase_spec) ?? 1);
                //产地
                item.product_area = itemInfo.product_area;
            }
        }

        /// <summary>
        /// 产生审核用表(sheet_master,sheet_detail)
        /// </summary>
        /// <param name="master">销售业务数据传输对象</param>
        public t_wm_sheet_master CreateApproveMasterForPos(SOMasterDTO master)
        {
            // A null master leaves the key empty, and that empty key is still passed to Find.
            string sheetNo = string.Empty;
            if (master != null)
            {
                sheetNo = master.sheet_no;
            }

            //数据层查询主
            var repSheetMaster = base.Repository.t_wm_sheet_master.Find(sheetNo);
            // When no sheet matches, nothing is changed and null is returned.
            if (repSheetMaster != null)
            {
                repSheetMaster.confirm_man = master.confirm_man;
                repSheetMaster.work_date = DateTime.Now;
                repSheetMaster.approve_flag = ApproveFlag.Approved;
                repSheetMaster.voucher_no = string.Empty;
            }
            return repSheetMaster;
        }
    }
}
