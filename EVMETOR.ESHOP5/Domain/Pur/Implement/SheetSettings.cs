using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// PO 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class POSetting : BaseSetting, IPOSetting
    {
        public bool UseMainSupply()
        {
            return Flag("po_use_main_supply");
        }

        public int PayValidDay()
        {
            return Number("po_pay_valid_day", 0);
        }

        public bool BranchInOutByCenter()
        {
            return Flag("po_branch_in_out_by_center");
        }

        public bool IgnoreItemBatch()
        {
            return Flag("po_ignore_item_batch");
        }

        public bool PurTaxInput()
        {
            return Flag("po_pur_tax_input");
        }

        public bool PromptInPriceLargerCost()
        {
            return Flag("po_prompt_in_price_larger_cost");
        }

        public bool PromptInPriceLargerInfoIn()
        {
            return Flag("po_prompt_in_price_larger_info_in");
        }

        public bool MustOrder()
        {
            return Flag("po_must_order");
        }

        public bool PromptPayAfterApprove()
        {
            return Flag("po_prompt_pay_after_approve");
        }

        public string PosPrintLeftPad()
        {
            return Text("po_pos_print_left_pad", "");
        }

        public bool ReturnBySheet()
        {
            return Flag("po_return_by_sheet");
        }

        public bool PromptReturnPriceLowerCost()
        {
            return Flag("po_prompt_return_price_lower_cost");
        }

        public bool AutoCalcPrice()
        {
            return Flag("po_auto_calc_price");
        }

        public bool PiZero()
        {
            return Flag("po_pi_zero");
        }

        public bool PiUpdateInPrice()
        {
            return Flag("po_pi_update_in_price");
        }

        public bool PiUpdateSupply()
        {
            return Flag("po_pi_update_supply");
        }

        public bool InOnlyOne()
        {
            return Flag("po_in_only_one");
        }

        public bool PiQtyLimitByOrder()
        {
            return Flag("po_pi_qty_limit_by_order");
        }

        public bool OverNotIn()
        {
            return Flag("po_over_not_in");
        }

        public int PurBuildDaysItem()
        {
            return Number("po_pur_build_days_item", 0);
        }

        public bool ReturnBySheetOnlyOne()
        {
            return Flag("po_return_by_sheet_only_one");
        }

        public bool RoQtyLimitByOrder()
        {
            return Flag("po_ro_qty_limit_by_order");
        }

        public int POValidDay()
        {
            return Number("po_valid_day", 0);
        }

        public bool PosPluFreshNo()
        {
            return Flag("po_pos_plu_fresh_no");
        }
    }
}
