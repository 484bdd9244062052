using System.Linq;
using EVMETOR.ESHOP5.Infrastructure.Repositories;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 交易方案：供应商对分店的授权（表 t_bd_branch_supcust_auth，一行一个分店、供应商的授权）
    /// </summary>
    public static class TradeSchemeSupplyConst
    {
        /// <summary>
        /// 未授权
        /// </summary>
        public const int NoGranted = 0;

        /// <summary>
        /// 已授权
        /// </summary>
        public const int Granted = 1;

        /// <summary>
        /// 查询供应商对分店的授权，auth 为授权记录（未授权时为 null）
        /// </summary>
        public static int TryGetAuthorized(string branchNo, string supcustNo, out BranchSupplierAuthDTO auth)
        {
            using (var rep = new EvmetorRepository())
            {
                auth = rep.Database.SqlQuery<BranchSupplierAuthDTO>(
                    "select branch_no, supcust_no from t_bd_branch_supcust_auth where branch_no = @p0 and supcust_no = @p1",
                    branchNo ?? "", supcustNo ?? "").FirstOrDefault();
            }
            return auth == null ? NoGranted : Granted;
        }
    }

    /// <summary>
    /// 分店供应商授权
    /// </summary>
    public class BranchSupplierAuthDTO
    {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 供应商编号
        /// </summary>
        public string supcust_no { get; set; }
    }
}
