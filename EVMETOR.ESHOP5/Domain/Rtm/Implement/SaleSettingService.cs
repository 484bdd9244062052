using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// 零售参数服务，参数取自系统参数表 t_sys_system，未设置时为 0
    /// </summary>
    public class SaleSettingService : BaseSetting, ISaleSettingService
    {
        public int RptSalemanProfit()
        {
            return Number("rpt_saleman_profit", 0);
        }

        public int JKUpAlert()
        {
            return Number("jk_up_alert", 0);
        }

        public int JKDownAlert()
        {
            return Number("jk_down_alert", 0);
        }

        public int JKUpAmt()
        {
            return Number("jk_up_amt", 0);
        }

        public int JKDownAmt()
        {
            return Number("jk_down_amt", 0);
        }

        public int JKAmtFs()
        {
            return Number("jk_amt_fs", 0);
        }
    }
}
