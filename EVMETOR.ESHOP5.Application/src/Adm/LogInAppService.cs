using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Adm
{
    /// <summary>
    /// 登录服务
    /// </summary>
    public class LogInAppService : BaseAppService
    {
        /// <summary>
        /// 运营指挥中心最后一次设置的 LOGO 图片与名称（系统参数 oper_cen_mainlogo、oper_cen_name），未设置为空
        /// </summary>
        public DCLogoDTO GetOperationTVLogo()
        {
            return new DCLogoDTO
            {
                LogoPath = SysSettingSrv.GetSystemValByVarId("oper_cen_mainlogo", ""),
                LogoName = SysSettingSrv.GetSystemValByVarId("oper_cen_name", "")
            };
        }
    }
}
