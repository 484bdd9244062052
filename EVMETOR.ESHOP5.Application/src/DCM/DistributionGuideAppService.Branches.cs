using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 配货向导的门店：可配货的门店列表与所选门店的资料
    /// </summary>
    public partial class DistributionGuideAppService
    {
        /// <summary>
        /// 除本店外的门店：tradeType 为逗号分隔的门店类型(空为不限)，clsNo 为门店类别前缀，query 按编号或名称模糊匹配
        /// </summary>
        public List<BranchDTO> QueryBranch(string currentBranchNo, string tradeType, string clsNo, string query)
        {
            List<string> tradeTypes = (tradeType ?? string.Empty).Split(',').Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
            IQueryable<t_bd_branch_info> branches = Repository.t_bd_branch_info.Where(b => b.branch_no != currentBranchNo);
            if (tradeTypes.Count > 0)
            {
                branches = branches.Where(b => tradeTypes.Contains(b.trade_type));
            }
            if (!string.IsNullOrEmpty(clsNo))
            {
                branches = branches.Where(b => b.branch_clsno.StartsWith(clsNo));
            }
            if (!string.IsNullOrEmpty(query))
            {
                branches = branches.Where(b => b.branch_no.Contains(query) || b.branch_name.Contains(query));
            }
            return branches.OrderBy(b => b.branch_no)
                .Select(b => new BranchDTO { id = b.branch_no, name = b.branch_name, man = b.branch_man, tel = b.branch_tel }).ToList();
        }

        /// <summary>
        /// 所选门店的资料，按门店编号排列
        /// </summary>
        public List<t_bd_branch_info> GetBranchInfo(string[] branchNos)
        {
            List<string> nos = (branchNos ?? new string[0]).ToList();
            return Repository.t_bd_branch_info.Where(b => nos.Contains(b.branch_no)).OrderBy(b => b.branch_no).ToList();
        }
    }
}
