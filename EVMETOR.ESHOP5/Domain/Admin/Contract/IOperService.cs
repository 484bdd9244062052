using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Admin.Contract
{
    /// <summary>
    /// 操作员服务
    /// </summary>
    public interface IOperService
    {
        /// <summary>按编号取操作员，不存在时返回 null</summary>
        t_sys_operator GetOperator(string operId);
        /// <summary>操作员不存在或状态为"停用"时返回 true</summary>
        bool CheckIsBlockUp(t_sys_operator oper);
        /// <summary>操作员是否分配了角色(t_sys_oper_roles)</summary>
        bool CheckIsProjectRole(string operId);
    }
}
