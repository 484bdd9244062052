using EVMETOR.ESHOP5.Domain.Fim.Contract;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Fim.Implement
{
    /// <summary>
    /// CP 单据校验
    /// </summary>
    public class CPValidator : BaseSheetValidator<t_fm_recpay_gx_master, t_fm_recpay_detail>, ICPValidator
    {
    }

    /// <summary>
    /// DP 单据校验
    /// </summary>
    public class DPValidator : BaseSheetValidator<t_fm_recpay_gx_master, t_fm_recpay_detail>, IDPValidator
    {
    }

    /// <summary>
    /// DX 单据校验
    /// </summary>
    public class DXValidator : BaseSheetValidator<t_fm_recpay_ly_master, t_fm_recpay_ly_detail>, IDXValidator
    {
    }

    /// <summary>
    /// FC 单据校验
    /// </summary>
    public class FCValidator : BaseSheetValidator<t_fm_charge_master, t_fm_charge_detail>, IFCValidator
    {
    }

    /// <summary>
    /// FG 单据校验
    /// </summary>
    public class FGValidator : BaseSheetValidator<t_fm_charge_master, t_fm_charge_detail>, IFGValidator
    {
    }

    /// <summary>
    /// HB 单据校验
    /// </summary>
    public class HBValidator : BaseSheetValidator<t_fm_charge_master, t_fm_charge_detail>, IHBValidator
    {
    }

    /// <summary>
    /// KB 单据校验
    /// </summary>
    public class KBValidator : BaseBusinessValidator<t_kb_sheet_master, t_kb_sheet_detail>, IKBValidator
    {
    }

    /// <summary>
    /// LY 单据校验
    /// </summary>
    public class LYValidator : BaseSheetValidator<t_fm_recpay_ly_master, t_fm_recpay_ly_detail>, ILYValidator
    {
    }

    /// <summary>
    /// PB 单据校验
    /// </summary>
    public class PBValidator : BaseSheetValidator<t_fm_charge_master, t_fm_charge_detail>, IPBValidator
    {
    }

    /// <summary>
    /// RC 单据校验
    /// </summary>
    public class RCValidator : BaseSheetValidator<t_fm_charge_master, t_fm_charge_detail>, IRCValidator
    {
    }

    /// <summary>
    /// RP 单据校验
    /// </summary>
    public class RPValidator : BaseSheetValidator<t_fm_recpay_master, t_fm_recpay_detail>, IRPValidator
    {
    }

    /// <summary>
    /// RV 单据校验
    /// </summary>
    public class RVValidator : BaseSheetValidator<t_fm_recpay_master, t_fm_recpay_detail>, IRVValidator
    {
    }

    /// <summary>
    /// ZP 单据校验
    /// </summary>
    public class ZPValidator : BaseSheetValidator<t_fm_recpay_master, t_fm_recpay_detail>, IZPValidator
    {
    }
}
