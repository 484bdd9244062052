using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Pur.Implement
{
    /// <summary>
    /// 供应商服务(t_bd_supcust_info，supcust_flag "S")
    /// </summary>
    public class SupplyService : ISupplyService
    {
        public const string SupplyFlag = "S";
        public const string CustomerFlag = "C";

        public t_bd_supcust_info GetSupply(string supplyNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_supcust_info.AsNoTracking().FirstOrDefault(s => s.supcust_flag == SupplyFlag && s.supcust_no == supplyNo);
            }
        }

        public List<t_bd_supcust_info> GetSupplies(string id)
        {
            return Search(id, new[] { SupplyFlag });
        }

        /// <summary>编码、名称或助记码包含 id 的供应商和客户</summary>
        public List<t_bd_supcust_info> GetSuppliesCustomers(string id)
        {
            return Search(id, new[] { SupplyFlag, CustomerFlag });
        }

        public bool CheckIsFrozenBussiness(t_bd_supcust_info sup)
        {
            return sup != null && sup.frozen_flag == "1";
        }

        public bool CheckIsFrozenCapital(t_bd_supcust_info sup)
        {
            return sup != null && sup.pay_flag == "1";
        }

        public bool CheckIsJointVenture(t_bd_supcust_info sup)
        {
            return sup != null && sup.sale_way != null && sup.sale_way.Trim() == "C";
        }

        /// <summary>按编码、名称或助记码模糊查找往来单位</summary>
        internal static List<t_bd_supcust_info> Search(string id, string[] flags)
        {
            string key = (id ?? string.Empty).Trim();
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_supcust_info.AsNoTracking()
                    .Where(s => flags.Contains(s.supcust_flag)
                        && (s.supcust_no.Contains(key) || s.sup_name.Contains(key) || s.sub_no.Contains(key)))
                    .OrderBy(s => s.supcust_no)
                    .ToList();
            }
        }
    }

    /// <summary>
    /// 基础代码服务(t_bd_base_code)
    /// </summary>
    public class BaseCodeService : IBaseCodeService
    {
        public IList<t_bd_base_code> GetSupplyDistModes()
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_base_code.AsNoTracking().Where(c => c.type_no == "SW").OrderBy(c => c.code_id).ToList();
            }
        }
    }
}
