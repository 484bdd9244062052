using System.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.PublicComponent
{
    /// <summary>
    /// 增值功能授权：系统参数 vafunc_nn 的登记值交许可服务校验，通过才可用
    /// </summary>
    public class AccessAuthorization
    {
        /// <summary>会员营销模块</summary>
        private const string MarketingFunc = "vafunc_19";

        /// <summary>
        /// 会员营销模块是否已授权
        /// </summary>
        public bool IsAccessible()
        {
            return IsAccessible(MarketingFunc);
        }

        /// <summary>
        /// 增值功能 vafuncId（如 vafunc_20）是否已授权
        /// </summary>
        public bool IsAccessible(string vafuncId)
        {
            string value;
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                value = rep.t_sys_system.Where(t => t.sys_var_id == vafuncId).Select(t => t.sys_var_value).FirstOrDefault();
            }
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            string workCode = vafuncId.StartsWith("vafunc_") ? vafuncId.Substring("vafunc_".Length) : vafuncId;
            string branchNo = GlobalContext.Gvar == null ? string.Empty : GlobalContext.Gvar.LoginBranchNo;
            string message = string.Empty;
            return LockOper.ValueAddedFunV2(workCode, value, branchNo, ref message);
        }

        /// <summary>
        /// 当前会话是否为演示版站点的登录
        /// </summary>
        public bool IsWebSiteFromEvmetorDemo()
        {
            return GlobalContext.Gvar != null && GlobalContext.Gvar.IsDemo;
        }
    }
}
