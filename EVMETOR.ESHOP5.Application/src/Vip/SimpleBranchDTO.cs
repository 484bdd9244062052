/*
 * Carries only a branch number and name, nothing more.
 */
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class SimpleBranchDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
    }
}
