/*
 * Provides lookups of member types and member labels for pickers and lists, each built by
 * gathering LINQ predicates into a list and applying them together against the repository. The
 * type lookups limit rows to the caller's area when one applies, falling back to rows marked ALL
 * if that area has no types of its own. Both type lookups can also put a synthetic ALL entry at
 * the top. The paged variants pass their predicates to Repository.Query, which also reports a
 * total count.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 数据字典操作
    /// </summary>
    public partial class CommonAppService : Core.BaseAppService
    {
        /// <summary>
        /// 根据类别ID获取会员类别列表
        /// </summary>
        public List<VipTypeDTO> QueryVipTypeById(string id, string currentAreaNo = null, bool isShowAllOption = false)
        {
            // Calling Trim on a null id throws here, so callers must pass a non-null id; an empty
            // or whitespace id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var lstExpressions = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_vip_type, bool>>>();
            if (!string.IsNullOrEmpty(currentAreaNo))
            {
                Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_vip_type, bool>> ExpressVipTypeAreaFoundByCurrent = null;
                ExpressVipTypeAreaFoundByCurrent = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                // This counts before filtering so that an area with no types of its own still sees
                // the shared types. For example, an area with zero matching rows falls through to
                // the branch_clsno == "ALL" filter.
                if (Repository.t_rm_vip_type.Count(ExpressVipTypeAreaFoundByCurrent) > 0)
                {
                    lstExpressions.Add(ExpressVipTypeAreaFoundByCurrent);
                }
                else
                {
                    lstExpressions.Add(t => t.branch_clsno.ToUpper() == "ALL");
                }
            }
            // Each predicate is applied with its own Where, so the area rule and this id match
            // must both hold.
            lstExpressions.Add(t => t.type_id.Contains(id.Trim()));

            IQueryable<EVMETOR.ESHOP5.Entity.t_rm_vip_type> entities = Repository.t_rm_vip_type.Select(o => o);
            foreach (var predicate in lstExpressions)
            {
                entities = entities.Where(predicate);
            }
            var data = entities.OrderBy(o => o.type_id).Select(o => new VipTypeDTO() { id = o.type_id, name = o.type_name.Trim(), memo = o.memo });

            if (isShowAllOption)
            {
                List<VipTypeDTO> dataAll = new List<VipTypeDTO>();
                dataAll.AddRange(data.ToList());
                // The test is reversed: it asks whether "ALL" contains the input. So an id of "a"
                // or "LL" adds the ALL option, but "X" or "ALLX" does not.
                if (!string.IsNullOrEmpty(id) && "ALL".Contains(id.Trim().ToUpper()))
                {
                    dataAll.Insert(0, new VipTypeDTO() { id = "ALL", name = "ALL" });
                }
                return dataAll;
            }
            return data.ToList();
        }

        public List<VipTypeDTO> QueryVipTypes(string query, int? pageIndex, int? pageSize, out int total,string currentAreaNo,string loginBranchNo,bool isAreaLogin, bool isShowAllOption = false)
        {
            var lstExpressions = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_vip_type, bool>>>();
            string areaEnabled = string.Empty;
            // Any setting value other than "1", including the default "0", turns area filtering
            // off.
            areaEnabled = _sysSet.GetSystemValByVarId("vip_manage_by_area", "0") == "1" ? "1" : "0";
            // Area filtering applies when the setting is on and the login is either a branch other
            // than "0000" or an area login.
            if (areaEnabled == "1" && (loginBranchNo != "0000" || isAreaLogin)) { //总部不限制，且不是区域管理员的情况下，只显示分区的会员
                Expression<Func<EVMETOR.ESHOP5.Entity.t_rm_vip_type, bool>> ExpressVipTypeAreaFoundByCurrent = null;
                ExpressVipTypeAreaFoundByCurrent = e => e.branch_clsno.ToUpper() != "ALL" && e.branch_clsno.ToUpper() == currentAreaNo.ToUpper();
                if (Repository.t_rm_vip_type.Count(ExpressVipTypeAreaFoundByCurrent) > 0)
                {
                    lstExpressions.Add(ExpressVipTypeAreaFoundByCurrent);
                }
                else
                {
                    lstExpressions.Add(t => t.branch_clsno.ToUpper() == "ALL");
                }
            }
            if (!string.IsNullOrWhiteSpace(query))
            {
                // A match on either the id or the name keeps the row, and the query text is
                // trimmed before matching.
                lstExpressions.Add(e => e.type_id.Contains(query.Trim()) || e.type_name.Contains(query.Trim()));
            }
            // The total comes from this call and is not changed later, so an ALL row inserted
            // below is not counted in it.
            var data = Repository.Query(lstExpressions, e => e.type_id, true, pageIndex, pageSize, out total);
            var idata =   data.Select(e => new VipTypeDTO
            {
                id = e.type_id,
                name = e.type_name.Trim(),
                memo = e.memo
            });

            if (isShowAllOption)
            {
                List<VipTypeDTO> dataAll = new List<VipTypeDTO>();
                dataAll.AddRange(idata.ToList());
                // An empty query always gets the ALL option. A non-empty one gets it only if "ALL"
                // contains the upper-cased query, so "al" qualifies and "b" does not.
                if (!string.IsNullOrEmpty(query))
                {
                    if ("ALL".Contains(query.Trim().ToUpper()))
                    {
                        dataAll.Insert(0, new VipTypeDTO() { id = "ALL", name = "ALL" });
                    }
                }
                else
                {
                    dataAll.Insert(0, new VipTypeDTO() { id = "ALL", name = "ALL" });
                }
                return dataAll;
            }
            return idata.ToList();
        }


        /// <summary>
        /// 根据标签ID获取会员标签列表
        /// </summary>
        public List<VipLabelDTO> QueryVipLabelById(string id, string currentAreaNo = null)
        {
            // As with the type lookup, a null id throws and an empty or blank id returns null. No
            // area filter is applied to labels.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var lstExpressions = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_vip_tag, bool>>>();
            lstExpressions.Add(t => t.tag_id.Contains(id.Trim()));

            IQueryable<EVMETOR.ESHOP5.Entity.t_bd_vip_tag> entities = Repository.t_bd_vip_tag.Select(o => o);
            foreach (var predicate in lstExpressions)
            {
                entities = entities.Where(predicate);
            }
            // Label names are trimmed as they are projected, and the results are ordered by tag
            // id.
            var data = entities.OrderBy(o => o.tag_id).Select(o => new VipLabelDTO() { id = o.tag_id, name = o.tag_name.Trim() });
            return data.ToList();
        }

        public List<VipLabelDTO> QueryVipLabels(string query, int? pageIndex, int? pageSize, out int total, string currentAreaNo, string loginBranchNo, bool isAreaLogin)
        {
            var lstExpressions = new List<Expression<Func<EVMETOR.ESHOP5.Entity.t_bd_vip_tag, bool>>>();
            // Unlike QueryVipTypes, this calls Trim before any null check, so a null query throws
            // instead of being treated as empty.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                lstExpressions.Add(e => e.tag_id.Contains(query.Trim()) || e.tag_name.Contains(query.Trim()));
            }
            var data = Repository.Query(lstExpressions, e => e.tag_id, true, pageIndex, pageSize, out total);
            var idata = data.Select(e => new VipLabelDTO
            {
                id = e.tag_id,
                name = e.tag_name.Trim()
            });
            return idata.ToList();
        }
    }
}
