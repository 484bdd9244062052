using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Wsm.Contract
{
    /// <summary>
    /// MM 单据校验
    /// </summary>
    public interface IMMValidator : ISheetValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
    }

    /// <summary>
    /// RI 单据校验
    /// </summary>
    public interface IRIValidator : ISheetValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
    }

    /// <summary>
    /// SO 单据校验
    /// </summary>
    public interface ISOValidator : ISheetValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
    }

    /// <summary>
    /// SS 单据校验
    /// </summary>
    public interface ISSValidator : ISheetValidator<t_wm_sheet_master, t_wm_sheet_detail>
    {
    }
}
