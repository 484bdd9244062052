using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// PF 单据校验
    /// </summary>
    public interface IPFValidator : ISheetValidator<t_pf_sheet_master, t_pf_sheet_detail>
    {
    }

    /// <summary>
    /// PI 单据校验
    /// </summary>
    public interface IPIValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }

    /// <summary>
    /// PO 单据校验
    /// </summary>
    public interface IPOValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }

    /// <summary>
    /// RO 单据校验
    /// </summary>
    public interface IROValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }

    /// <summary>
    /// RT 单据校验
    /// </summary>
    public interface IRTValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }
}
