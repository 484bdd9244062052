/*
 * Three string properties with no logic, all null until assigned.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    public class BranchCostDTO
    {
        public string fee_code { get; set; }
        public string dfgdfg { get; set; }
        public string remark { get; set; }
    }
}
