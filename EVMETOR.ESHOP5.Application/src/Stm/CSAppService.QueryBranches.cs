/*
 * Returns branches that match filters built from the area and query parameters, each paired with
 * the number and name of its apply branch, along with the total match count; paging is applied
 * only when both page values are given.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Stm;
using EVMETOR.ESHOP5.Entity;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO,
            t_im_comb_split_master, t_im_comb_split_detail>
    {
        public List<BranchDTO> QueryBranches(bool isArea, string areaNo, Dictionary<string, object> queryParams,
            int? pageIndex, int? pageSize, out int total)
        {
            var where = CreateBranchWhereExpression(isArea, areaNo, queryParams);
            var temp = Repository.Query<t_bd_branch_info, string>(where, e => e.branch_clsno, true);
            // A left join through DefaultIfEmpty keeps branches with no matching apply branch, and
            // only rows with a non-empty apply_branch_no can be joined to.
            var result = from t in temp
                         join b in Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null)
                         on t.apply_branch_no
                         equals b.branch_no into left1
                         from l1 in left1.DefaultIfEmpty()
                         select new BranchDTO
                         {
                             id = t.branch_no,
                             name = t.branch_name,
                             man = t.branch_man,
                             tel = t.branch_tel,
                             apply_branch_no = l1.branch_no,
                             apply_branch_name = l1.branch_name
                         };
            // total is the number of matching rows before paging.
            total = result.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based, so page 3 of size 20 skips 40 rows and takes 20, and
                // ordering by id here replaces the earlier branch_clsno order.
                result = result.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            // If either page value is missing, every matching row is returned.
            return result.ToList();
        }

    }
}
