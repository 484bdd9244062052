/*
 * Reads branch records from the repository's t_bd_branch_info set. GetBranchInfo maps one branch,
 * found by its branch number, to a DTO with its name, contact, phone and address.
 * GetSubBranchNoList returns the numbers of branches whose header is the given branch and whose
 * trade type is 2, 3 or 8. Both methods skip the query when the input is blank.
 */
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 机构应用服务类
    /// </summary>
    public partial class BranchAppService : BaseAppService
    {

        #region 获取机构信息
        /// <summary>
        /// 获取机构信息
        /// </summary>
        /// <returns></returns>
        public BranchInfoDTO GetBranchInfo(string branchId)
        {
            BranchInfoDTO results = new BranchInfoDTO();
            // A blank id returns an empty DTO, but an unmatched id returns null from
            // FirstOrDefault, so callers may get either one.
            if (!string.IsNullOrWhiteSpace(branchId))
            {
                results = _Repository.t_bd_branch_info
                    .Where(branchInfo => branchInfo.branch_no == branchId)
                    .Select(branchInfo => new BranchInfoDTO
                    {
                        Id = branchInfo.branch_no,
                        Name = branchInfo.branch_name,
                        Contact = branchInfo.branch_man,
                        ContactPhone = branchInfo.branch_tel,
                        BranchAddress = branchInfo.address
                    })
                    .FirstOrDefault();
            }
            return results;
        }
        #endregion

        #region 获取某门店的直属机构的机构编号列表
        /// <summary>
        /// 获取某门店的直属机构的机构编号列表
        /// </summary>
        /// <param name="branchNoHeaderNo"></param>
        /// <returns></returns>
        public List<string> GetSubBranchNoList(string branchNoHeaderNo)
        {
            // A blank header number returns an empty list without touching the repository.
            if (string.IsNullOrWhiteSpace(branchNoHeaderNo))
            {
                return new List<string>();
            }
            // Only branches with trade type 2, 3 or 8 are kept. For example, a branch with trade
            // type "1" under the same header is left out.
            return _Repository.t_bd_branch_info.Where(
                    u => u.branch_header == branchNoHeaderNo && (u.trade_type == "2" || u.trade_type == "3" || u.trade_type == "8"))
                    .Select(u => u.branch_no).ToList();
        }
        #endregion


    }
}
