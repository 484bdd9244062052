using System.Configuration;

namespace EVMETOR.Common
{
    /// <summary>
    /// 全局公共函数
    /// </summary>
    public static class Gfunc
    {
        /// <summary>
        /// 提示框标题
        /// </summary>
        public static string AppTitle = "提示";

        /// <summary>
        /// 读取程序配置文件 appSettings 中的参数，未配置或为空时返回默认值
        /// </summary>
        public static string GetConfigValue(string key, string defaultValue)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrEmpty(value) ? defaultValue : value;
        }
    }
}
