using System.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Admin.Implement
{
    /// <summary>
    /// 操作员服务(t_sys_operator)
    /// </summary>
    public class OperService : IOperService
    {
        /// <summary>停用状态</summary>
        public const string BlockUpStatus = "停用";

        public t_sys_operator GetOperator(string operId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_sys_operator.AsNoTracking().FirstOrDefault(o => o.oper_id == operId);
            }
        }

        public bool CheckIsBlockUp(t_sys_operator oper)
        {
            return oper == null || (oper.oper_status != null && oper.oper_status.Trim() == BlockUpStatus);
        }

        public bool CheckIsProjectRole(string operId)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_sys_oper_roles.Any(r => r.oper_id == operId);
            }
        }
    }
}
