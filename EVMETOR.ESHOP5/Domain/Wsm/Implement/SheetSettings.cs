using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// SS 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class SSSetting : BaseSetting, ISSSetting
    {
        public bool PromptPriceBelowCost()
        {
            return Flag("ss_prompt_price_below_cost");
        }

        public bool IsWSPOSPrintSpec()
        {
            return Flag("ss_is_wspos_print_spec");
        }

        public string VipManageByArea()
        {
            return Text("vip_manage_by_area", "0");
        }

        public bool Iswmusevip()
        {
            return Flag("ss_iswmusevip");
        }

        public bool PayAfterApprove()
        {
            return Flag("ss_pay_after_approve");
        }

        public int SSValidDay()
        {
            return Number("ss_valid_day", 0);
        }

        public bool AutoCalcPrice()
        {
            return Flag("ss_auto_calc_price");
        }

        public bool SODisplayPresale()
        {
            return Flag("ss_so_display_presale");
        }

        public bool SOBySS()
        {
            return Flag("ss_so_by_ss");
        }

        public bool RIBySO()
        {
            return Flag("ss_ri_by_so");
        }

        public bool IgnoreItemBatch()
        {
            return Flag("ss_ignore_item_batch");
        }
    }
}
