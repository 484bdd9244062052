using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 进货单应用服务
    /// </summary>
    public class PIAppServiceForPos : PIAppService
    {
        private PIValidatorForPos _sheetVal = new PIValidatorForPos();


        /// <summary>
        /// 补充明细商品信息
        /// </summary>
        public new void CompleteItemInfo(PIDetailDTO item)
        {
            // The lookup is by item number alone; when no item record matches, the detail is left
            // exactly as it came in.
            string key = item.item_no;
            t_bd_item_info _itemInfo = Repository.t_bd_item_info.Find(key);

            if (_itemInfo != null)
            {
                item.tax = _itemInfo.purchase_tax;
                item.item_size = _itemInfo.item_size;
                // A missing or zero purchase spec counts as 1, so there is no divide-by-zero; for
                // example, real_qty 24 with spec 6 gives large_qty 4, and a null real_qty gives 0.
                item.large_qty = (item.real_qty ?? 0) / (_itemInfo.purchase_spec == 0 || _itemInfo.purchase_spec == null ? 1 : _itemInfo.purchase_spec);
                item.product_area = item.product_area;
            }
        }



        /// <summary>
        /// 从单据主表DTO创建审批主表对象
        /// </summary>
        public t_pm_sheet_master CreateApproveMasterForPos(PIMasterDTO master)
        {
            // With a null master the key stays empty and the Find is still run; the fields below
            // are only touched when a sheet is found.
            string key = string.Empty;
            if (master != null)
            {
                key = master.sheet_no;
            }

            t_pm_sheet_master _sheetMaster = Repository.t_pm_sheet_master.Find(key);
            if (_sheetMaster != null)
            {
                _sheetMaster.confirm_man = master.confirm_man;
                _sheetMaster.work_date = DateTime.Now;
                // The sheet is marked approved, stamped with the current time and given an empty
                // voucher number; null is returned when no sheet matches the number.
                _sheetMaster.approve_flag = ApproveFlag.Approved;
                _sheetMaster.voucher_no = string.Empty;
            }
            return _sheetMaster;
        }

    }
}
