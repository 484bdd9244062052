using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Rtm.Contract
{
    /// <summary>
    /// AO 单据校验
    /// </summary>
    public interface IAOValidator : ISheetValidator<t_fm_cash_master, t_fm_cash_detail>
    {
    }

    /// <summary>
    /// JK 单据校验
    /// </summary>
    public interface IJKValidator : ISheetValidator<t_rm_payin_master, t_rm_payin_detail>
    {
    }
}
