using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Vip.Implement
{
    /// <summary>
    /// 会员积分方案单(t_rm_vip_plusmaster)的校验
    /// </summary>
    public class PLValidator : BaseBusinessValidator<t_rm_vip_plusmaster, t_rm_vip_plusdetail>
    {
    }

    /// <summary>
    /// 会员卡消费单(t_rm_tend_vip_conver_master)的校验
    /// </summary>
    public class CFValidator : BaseSheetValidator<t_rm_tend_vip_conver_master, t_rm_tend_vip_conver_detail>
    {
    }

    /// <summary>
    /// 会员生日方案(t_vip_birthday_plan_master)的校验
    /// </summary>
    public class VBValidator : BaseSheetValidator<t_vip_birthday_plan_master, t_vip_birthday_plan_detail>
    {
    }
}
