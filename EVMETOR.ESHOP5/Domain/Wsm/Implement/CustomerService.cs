using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Domain.Wsm.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Domain.Wsm.Implement
{
    /// <summary>
    /// 客户服务(t_bd_supcust_info，supcust_flag "C")
    /// </summary>
    public class CustomerService : ICustomerService
    {
        private const string HeadBranchNo = "0000";

        public t_bd_supcust_info GetCustomer(string customerNo)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_supcust_info.AsNoTracking().FirstOrDefault(s => s.supcust_flag == SupplyService.CustomerFlag && s.supcust_no == customerNo);
            }
        }

        public List<t_bd_supcust_info> GetCustomers(string id)
        {
            return SupplyService.Search(id, new[] { SupplyService.CustomerFlag });
        }

        public bool CheckIsFrozenBussiness(t_bd_supcust_info cust)
        {
            return cust != null && cust.frozen_flag == "1";
        }

        public List<string> GetSupcustInfo(string branchNo, bool includeHeadOffice)
        {
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                var query = rep.t_bd_supcust_info.Where(s => s.supcust_flag == SupplyService.CustomerFlag);
                query = includeHeadOffice
                    ? query.Where(s => s.other1 == branchNo || s.other1 == null || s.other1 == "" || s.other1 == HeadBranchNo)
                    : query.Where(s => s.other1 == branchNo);
                return query.Select(s => s.supcust_no).ToList();
            }
        }

        public List<string> GetLowerLevelSupcustInfo(List<string> branchNos)
        {
            List<string> nos = branchNos ?? new List<string>();
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                return rep.t_bd_supcust_info
                    .Where(s => s.supcust_flag == SupplyService.CustomerFlag && nos.Contains(s.other1))
                    .Select(s => s.supcust_no).ToList();
            }
        }
    }

    /// <summary>
    /// 客户校验：信用额度(credit_amt)与往来未结金额(t_fm_recpay_flow)
    /// </summary>
    public class CustomerValidator : ICustomerValidator
    {
        public bool ValidOverCredit(string customerNo)
        {
            t_bd_supcust_info cust = new CustomerService().GetCustomer(customerNo);
            decimal credit = cust == null ? 0 : (cust.credit_amt ?? 0);
            // 未设信用额度的客户不受限制
            if (credit <= 0)
            {
                return false;
            }
            using (EvmetorRepository rep = new EvmetorRepository())
            {
                decimal? unpaid = rep.Database.SqlQuery<decimal?>(
                    "select sum(isnull(should_amt,0) - isnull(already_amt,0)) from t_fm_recpay_flow where supcust_no=@supcust_no",
                    new SqlParameter("@supcust_no", customerNo ?? string.Empty)).FirstOrDefault();
                return (unpaid ?? 0) > credit;
            }
        }
    }
}
