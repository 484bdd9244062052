/*
 * Reads one system setting as a string through ConfigManager.GetDBConfig, passing varId and an
 * optional fallback that defaults to null.
 */
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Phone.Vip
{
    /// <summary>
    /// VIP会员办卡App应用层类
    /// </summary>
    public class MMakeVipCardAppService : BaseAppService
    {
        /// <summary>
        /// 得到系统设置
        /// </summary>
        public string GetSystemValByVarId(string varId, string defaultVal = null)
        {
            return ConfigManager.GetDBConfig<string>(varId, defaultVal);
        }
    }
}
