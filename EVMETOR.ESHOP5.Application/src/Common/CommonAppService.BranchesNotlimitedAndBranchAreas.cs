/*
 * Reads branch and branch-area records from the repository and maps them to lightweight DTOs for
 * lookup lists. The branch search stacks optional filters on open branches, adds the name of each
 * branch's apply branch through a left join, and pages only when both paging values are given. The
 * area lookups search area classification numbers or return the classification number of a single
 * branch.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 公共应用服务
    /// </summary>

    public partial class CommonAppService : BaseAppService
    {

        public List<BranchDTO> QueryBranchesNotlimited(string loginBranchNo, bool isArea, string areaNo, string clsNo, 
           string contrainTradeTypes,string filterTradeTypes,string query, int? pageIndex, int? pageSize,out int total)
        {
            // The total stays 1 unless both pageIndex and pageSize are given, because the count is
            // only taken on the paging path.
            total = 1;
            var q = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            // Both query and clsNo must be non-null, since Trim is called on them before any
            // check.
            if (!string.IsNullOrEmpty(query.Trim()) &&  !string.IsNullOrWhiteSpace(query.Trim()))
            {
                q = q.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                q = q.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // The allowed trade types come as one pipe-separated string, for example "A|B"
                // gives the list A, B.
                var constraints= contrainTradeTypes.Split('|').ToList();
                q= q.Where(s => constraints.Contains(s.trade_type));
            }
            //过滤网点--能否办理业务
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var filters=filterTradeTypes.Split('|').ToList();
                var b1 = Repository.t_bd_branch_info.Where(t => t.branch_no.Trim().Length == 4 && !filters.Contains(t .trade_type));                
                // A branch is kept only if its first four number characters match a four-character
                // branch whose trade type is not filtered, for example 00120005 needs branch 0012.
                q = q.Join(b1,q1=>q1.branch_no.Trim().Substring(0,4), r=>r.branch_no.Trim(), (q1,r)=>q1);          
                
            }            
            // This is a left join, so branches without a matching apply branch are still returned.
            var query2 = from t in q
                         join left1 in Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null) on t.apply_branch_no equals left1.branch_no
                         into j
                         from l1 in j.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = t.branch_no,
                             name = t.branch_name,
                             man = t.branch_man,
                             tel = t.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };
          
           
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                total = query2.Count();
                // Pages start at 1, so pageIndex 3 with pageSize 20 skips 40 rows.
                query2 = query2.OrderBy(i=>i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return query2.ToList();
           
        }
        public List<BranchAreaDTO> QueryBranchAreasById(bool isArea, string areaNo,string id)
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                // A blank id gives null rather than an empty list.
                return null;
            }
            var q = Repository.Query<t_bd_branch_area, string>(e => e.branch_clsno.Contains(id.Trim()), e => e.branch_clsno, true);
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // With an area, results narrow to that area itself or to areas whose parent number
                // contains it.
                q = q.Where(e => e.branch_clsno.Equals(areaNo.Trim()) || e.branch_cls_parent.Contains(areaNo.Trim()));
            }
            var q1 = q.OrderBy(b => b.branch_clsno).Select(b => new BranchAreaDTO { id = b.branch_clsno.Trim(), name = b.branch_clsname.Trim() });
            return q1.ToList();
        }
        public BranchAreaDTO QueryBranchAreasByBranchId(string branchNo)
        {
            var t = Repository.t_bd_branch_info.Where(e => e.branch_no == branchNo).FirstOrDefault();
            var b = new BranchAreaDTO();
            // An unknown branch still gives a DTO, only with a null id.
            b.id = t == null ? null : t.branch_clsno;
            return b;
        }
    }
}
