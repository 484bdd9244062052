using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// PF 单据校验
    /// </summary>
    public class PFValidator : BaseFSBusinessValidator<t_pf_sheet_master, t_pf_sheet_detail>, IPFValidator
    {
    }

    /// <summary>
    /// PI 单据校验
    /// </summary>
    public class PIValidator : BaseFSBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>, IPIValidator
    {
    }

    /// <summary>
    /// PI 单据(POS 端)校验
    /// </summary>
    public class PIValidatorForPos : PIValidator
    {
    }

    /// <summary>
    /// PO 单据校验
    /// </summary>
    public class POValidator : BaseFSBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>, IPOValidator
    {
    }

    /// <summary>
    /// RO 单据校验
    /// </summary>
    public class ROValidator : BaseFSBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>, IROValidator
    {
    }

    /// <summary>
    /// RT 单据校验
    /// </summary>
    public class RTValidator : BaseFSBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>, IRTValidator
    {
    }
}
