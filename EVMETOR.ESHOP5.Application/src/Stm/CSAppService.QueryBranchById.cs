/*
 * Lists branches matching filters built from isArea, areaNo and queryParams, ordered by
 * branch_clsno, each left-joined to the branch its apply_branch_no names, and returns them as
 * BranchDTO rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

using EVMETOR.ESHOP5.Entity;

using EVMETOR.ESHOP5.Common;
using System.Data;


namespace EVMETOR.ESHOP5.Application.Stm
{
    // 组合拆分领用单

    public partial class CSAppService : BaseSheetAppService<CSMasterDTO, CSDetailDTO, CSOrderDTO, t_im_comb_split_master, t_im_comb_split_detail>
    {
        /// <summary>
        /// 本部门及其子部门
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, bool isArea, string areaNo, Dictionary<string, object> queryParams)
        {
            // A blank or whitespace-only id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            List<Expression<Func<t_bd_branch_info, bool>>> levelWhere = CreateBranchByIdWhereExpression(isArea, areaNo, queryParams);
            var headBranchList = Repository.Query(levelWhere, e => e.branch_clsno, true);

            // Only branches whose own apply_branch_no is set can be the joined apply branch, so a
            // referenced branch without one is treated as no match.
            var applyBranchList = Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);

            // GroupJoin with DefaultIfEmpty is a left outer join: every filtered branch stays,
            // once per matching apply branch.
            var c = headBranchList
                .GroupJoin(
                applyBranchList,
                p => p.apply_branch_no,
                b => b.branch_no,
                (p, left1) => new
                {
                    p,
                    left1
                }
                ).SelectMany(h => h.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO
                {
                    id = h.p.branch_no,
                    name = h.p.branch_name,
                    man = h.p.branch_man,
                    tel = h.p.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });
            // The query runs only here, when the list is built.
            return c.ToList();
        }
    }
}
