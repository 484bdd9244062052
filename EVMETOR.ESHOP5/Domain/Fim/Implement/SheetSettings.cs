using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// LY 单据参数，取自系统参数表 t_sys_system
    /// </summary>
    public class LYSetting : BaseSetting, ILYSetting
    {
        public bool BillSummaryMode()
        {
            return Flag("ly_bill_summary_mode");
        }
    }
}
