using System.Collections.Generic;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Domain.Wsm.Contract
{
    /// <summary>
    /// 客户服务(t_bd_supcust_info，supcust_flag "C")。客户所属门店记在 other1 中。
    /// </summary>
    public interface ICustomerService
    {
        /// <summary>按编码取客户，不存在时返回 null</summary>
        t_bd_supcust_info GetCustomer(string customerNo);
        /// <summary>编码、名称或助记码包含 id 的客户</summary>
        List<t_bd_supcust_info> GetCustomers(string id);
        /// <summary>是否冻结业务(frozen_flag "1")</summary>
        bool CheckIsFrozenBussiness(t_bd_supcust_info cust);
        /// <summary>门店的客户编码；includeHeadOffice 为 true 时含未指定门店及总部的客户</summary>
        List<string> GetSupcustInfo(string branchNo, bool includeHeadOffice);
        /// <summary>属于所给门店的客户编码</summary>
        List<string> GetLowerLevelSupcustInfo(List<string> branchNos);
    }

    /// <summary>
    /// 客户校验
    /// </summary>
    public interface ICustomerValidator
    {
        /// <summary>客户未结金额超过信用额度时返回 true</summary>
        bool ValidOverCredit(string customerNo);
    }
}
