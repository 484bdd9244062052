using EVMETOR.ESHOP5.Domain.DCM.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.DCM.Implement
{
    /// <summary>
    /// AP 单据校验
    /// </summary>
    public class APValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IAPValidator
    {
    }

    /// <summary>
    /// CH 单据校验
    /// </summary>
    public class CHValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ICHValidator
    {
    }

    /// <summary>
    /// DI 单据校验
    /// </summary>
    public class DIValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IDIValidator
    {
    }

    /// <summary>
    /// DI 单据(POS 端)校验
    /// </summary>
    public class DIValidatorForPos : DIValidator
    {
    }

    /// <summary>
    /// DO 单据校验
    /// </summary>
    public class DOValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IDOValidator
    {
    }

    /// <summary>
    /// DO 单据(POS 端)校验
    /// </summary>
    public class DOValidatorForPos : DOValidator
    {
    }

    /// <summary>
    /// DY 单据校验
    /// </summary>
    public class DYValidator : BaseFSBusinessValidator<t_pm_sheet_master, t_pm_sheet_detail>, IDYValidator
    {
    }

    /// <summary>
    /// MD 单据校验
    /// </summary>
    public class MDValidator : BaseFSBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, IMDValidator
    {
    }

    /// <summary>
    /// TA 单据校验
    /// </summary>
    public class TAValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITAValidator
    {
    }

    /// <summary>
    /// TC 单据校验
    /// </summary>
    public class TCValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITCValidator
    {
    }

    /// <summary>
    /// TI 单据校验
    /// </summary>
    public class TIValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITIValidator
    {
    }

    /// <summary>
    /// TN 单据校验
    /// </summary>
    public class TNValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITNValidator
    {
    }

    /// <summary>
    /// TO 单据校验
    /// </summary>
    public class TOValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITOValidator
    {
    }

    /// <summary>
    /// TY 单据校验
    /// </summary>
    public class TYValidator : BaseBusinessValidator<t_im_sheet_master, t_im_sheet_detail>, ITYValidator
    {
    }
}
