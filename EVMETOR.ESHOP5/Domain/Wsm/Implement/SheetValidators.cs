using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// MM 单据校验
    /// </summary>
    public class MMValidator : BaseBusinessValidator<t_wm_sheet_master, t_wm_sheet_detail>, IMMValidator
    {
    }

    /// <summary>
    /// RI 单据校验
    /// </summary>
    public class RIValidator : BaseFSBusinessValidator<t_wm_sheet_master, t_wm_sheet_detail>, IRIValidator
    {
    }

    /// <summary>
    /// SO 单据校验
    /// </summary>
    public class SOValidator : BaseFSBusinessValidator<t_wm_sheet_master, t_wm_sheet_detail>, ISOValidator
    {
    }

    /// <summary>
    /// SO 单据(POS 端)校验
    /// </summary>
    public class SOValidatorForPos : SOValidator
    {
    }

    /// <summary>
    /// SS 单据校验
    /// </summary>
    public class SSValidator : BaseFSBusinessValidator<t_wm_sheet_master, t_wm_sheet_detail>, ISSValidator
    {
    }
}
