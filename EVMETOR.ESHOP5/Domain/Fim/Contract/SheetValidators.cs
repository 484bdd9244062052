using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Contract
{
    /// <summary>
    /// CP 单据校验
    /// </summary>
    public interface ICPValidator : ISheetValidator<t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
    }

    /// <summary>
    /// DP 单据校验
    /// </summary>
    public interface IDPValidator : ISheetValidator<t_fm_recpay_gx_master, t_fm_recpay_detail>
    {
    }

    /// <summary>
    /// DX 单据校验
    /// </summary>
    public interface IDXValidator : ISheetValidator<t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
    }

    /// <summary>
    /// FC 单据校验
    /// </summary>
    public interface IFCValidator : ISheetValidator<t_fm_charge_master, t_fm_charge_detail>
    {
    }

    /// <summary>
    /// FG 单据校验
    /// </summary>
    public interface IFGValidator : ISheetValidator<t_fm_charge_master, t_fm_charge_detail>
    {
    }

    /// <summary>
    /// HB 单据校验
    /// </summary>
    public interface IHBValidator : ISheetValidator<t_fm_charge_master, t_fm_charge_detail>
    {
    }

    /// <summary>
    /// KB 单据校验
    /// </summary>
    public interface IKBValidator : ISheetValidator<t_kb_sheet_master, t_kb_sheet_detail>
    {
    }

    /// <summary>
    /// LY 单据校验
    /// </summary>
    public interface ILYValidator : ISheetValidator<t_fm_recpay_ly_master, t_fm_recpay_ly_detail>
    {
    }

    /// <summary>
    /// PB 单据校验
    /// </summary>
    public interface IPBValidator : ISheetValidator<t_fm_charge_master, t_fm_charge_detail>
    {
    }

    /// <summary>
    /// RC 单据校验
    /// </summary>
    public interface IRCValidator : ISheetValidator<t_fm_charge_master, t_fm_charge_detail>
    {
    }

    /// <summary>
    /// RP 单据校验
    /// </summary>
    public interface IRPValidator : ISheetValidator<t_fm_recpay_master, t_fm_recpay_detail>
    {
    }

    /// <summary>
    /// RV 单据校验
    /// </summary>
    public interface IRVValidator : ISheetValidator<t_fm_recpay_master, t_fm_recpay_detail>
    {
    }

    /// <summary>
    /// ZP 单据校验
    /// </summary>
    public interface IZPValidator : ISheetValidator<t_fm_recpay_master, t_fm_recpay_detail>
    {
    }
}
