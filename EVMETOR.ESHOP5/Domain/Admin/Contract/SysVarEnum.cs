namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 系统参数编号(t_sys_system.sys_var_id)：名称即参数编号，取值用 ToString()
    /// </summary>
    public enum SysVarEnum
    {
        /// <summary>允许查看其它门店库存</summary>
        Look_Other_Stock
    }
}
