namespace EVMETOR.ESHOP5.Application.Admin.Contract
{
    /// <summary>
    /// 系统参数号(t_sys_system.sys_var_id)，以名称取参数值
    /// </summary>
    public enum SysArgument
    {
        /// <summary>一级品牌为 6 位编码</summary>
        brand_one_level_6bit
    }
}
