namespace EVMETOR.ESHOP5.Domain.Core
{
    /// <summary>
    /// 单据参数基类：各单据的参数存放在系统参数表 t_sys_system 中
    /// </summary>
    public abstract class BaseSetting
    {
        /// <summary>参数值为 "1" 时为开启，未设置时为关闭</summary>
        protected bool Flag(string varId)
        {
            return ConfigManager.GetDBConfig(varId, "0") == "1";
        }

        protected int Number(string varId, int defaultVal)
        {
            return ConfigManager.GetDBConfig(varId, defaultVal);
        }

        protected string Text(string varId, string defaultVal)
        {
            return ConfigManager.GetDBConfig(varId, defaultVal);
        }
    }
}
