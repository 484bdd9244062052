using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Pur.Contract
{
    /// <summary>
    /// 供应商服务(t_bd_supcust_info，supcust_flag "S")
    /// </summary>
    public interface ISupplyService
    {
        /// <summary>按编码取供应商，不存在时返回 null</summary>
        t_bd_supcust_info GetSupply(string supplyNo);
        /// <summary>编码、名称或助记码包含 id 的供应商</summary>
        List<t_bd_supcust_info> GetSupplies(string id);
        /// <summary>是否冻结业务(frozen_flag "1")</summary>
        bool CheckIsFrozenBussiness(t_bd_supcust_info sup);
        /// <summary>是否冻结账款(pay_flag "1")</summary>
        bool CheckIsFrozenCapital(t_bd_supcust_info sup);
        /// <summary>是否联营供应商(经营方式 sale_way "C")</summary>
        bool CheckIsJointVenture(t_bd_supcust_info sup);
    }

    /// <summary>
    /// 基础代码服务(t_bd_base_code)
    /// </summary>
    public interface IBaseCodeService
    {
        /// <summary>供应商经营方式(代码类型 "SW")</summary>
        IList<t_bd_base_code> GetSupplyDistModes();
    }
}
