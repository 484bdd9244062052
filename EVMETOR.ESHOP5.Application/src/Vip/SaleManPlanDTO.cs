/*
 * Plain data holder that pairs a salesperson id and name with a branch number and name and a memo;
 * it has no logic.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;


namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SaleManPlanDTO : BaseEntityDTO
    {
        public string sale_id { get; set; }
        public string sale_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string memo { get; set; }
    }
}
