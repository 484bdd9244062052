using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.DCM.Contract
{
    /// <summary>
    /// AP 单据校验
    /// </summary>
    public interface IAPValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// CH 单据校验
    /// </summary>
    public interface ICHValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// DI 单据校验
    /// </summary>
    public interface IDIValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// DO 单据校验
    /// </summary>
    public interface IDOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// DY 单据校验
    /// </summary>
    public interface IDYValidator : ISheetValidator<t_pm_sheet_master, t_pm_sheet_detail>
    {
    }

    /// <summary>
    /// MD 单据校验
    /// </summary>
    public interface IMDValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TA 单据校验
    /// </summary>
    public interface ITAValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TC 单据校验
    /// </summary>
    public interface ITCValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TI 单据校验
    /// </summary>
    public interface ITIValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TN 单据校验
    /// </summary>
    public interface ITNValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TO 单据校验
    /// </summary>
    public interface ITOValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }

    /// <summary>
    /// TY 单据校验
    /// </summary>
    public interface ITYValidator : ISheetValidator<t_im_sheet_master, t_im_sheet_detail>
    {
    }
}
