using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Rtm.Implement
{
    /// <summary>
    /// AO 单据校验
    /// </summary>
    public class AOValidator : BaseSheetValidator<t_fm_cash_master, t_fm_cash_detail>, IAOValidator
    {
    }

    /// <summary>
    /// JK 单据校验
    /// </summary>
    public class JKValidator : BaseSheetValidator<t_rm_payin_master, t_rm_payin_detail>, IJKValidator
    {
    }
}
