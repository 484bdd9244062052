/*
 * Looks up visit subjects and operators by a search text and projects each match into a small DTO
 * with an id and a name. Visit subjects are matched on their code, either as one unpaged list or
 * paged through the repository Query helper, which also reports a total. Operator lookup builds a
 * list of filter expressions: a text match on id or name, an optional status exclusion, and, for
 * any login other than 1001, a limit to the branch numbers picked from the session's Gvar values.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using static EVMETOR.ESHOP5.PublicComponent.GlobalContext;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public List<VisitSubjectDTO> QueryVisitSubjectById(string id)
        {
            // id must not be null, because Trim runs before the emptiness test; a blank or
            // whitespace-only id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            // Matches any subject code that contains the trimmed id, so "12" also finds "0123";
            // both output fields are trimmed.
            var result = base.Repository.t_rm_vip_visit_master.Where(o => o.visit_subjectno.Contains(id.Trim())).Select(q => new VisitSubjectDTO()
            {
                id = q.visit_subjectno.Trim(),
                name = q.visit_subject.Trim()
            });
            return result.ToList();
        }

        public List<VisitSubjectDTO> QueryVisitSubjects(string query, int? pageIndex, int? pageSize, out int total)
        {
            List<Expression<Func<t_rm_vip_visit_master, bool>>> lstFilter = new List<Expression<Func<t_rm_vip_visit_master, bool>>>();
            // query must not be null; a blank query adds no filter, so every subject is paged.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                lstFilter.Add(e => e.visit_subjectno.Contains(query.Trim()) ||
                                          e.visit_subject.Contains(query.Trim()));
            }
            // The Query helper receives the filters, visit_subjectno as the ordering key and the
            // paging arguments, and it fills total.
            var q = base.Repository.Query<t_rm_vip_visit_master, string>(lstFilter, e => e.visit_subjectno, true, pageIndex, pageSize, out total).Select(e => new VisitSubjectDTO()
            {
                id = e.visit_subjectno.Trim(),
                name = e.visit_subject.Trim()
            });
            return q.ToList();
        }

        public List<OperDTO> QueryOperById(string id, string operType)
        {
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            List<Expression<Func<t_sys_operator, bool>>> lstFilter = new List<Expression<Func<t_sys_operator, bool>>>();
            lstFilter.Add(e => e.oper_id.Contains(id.Trim()) ||
                                          e.oper_name.Contains(id.Trim()));
            // Only whether operType is present counts: null or empty hides operators whose status
            // is 停用, and any other value keeps them.
            if ((operType == null || string.IsNullOrEmpty(operType)))
                lstFilter.Add(e => e.oper_status != "停用");
            if (Gvar.OperId != "1001")//判断当前登录工号是否非超级管理员,如果是则无限制，否则要对可查县范围进行限制。
            {
                EvmetorRepository db = new EvmetorRepository();
                string CurrentBranchNo = Gvar.LoginBranchNo;
                bool isAreaOper = Gvar.IsAreaOper;
                string CurrentAreaNo = Gvar.CBranchAearNo;
                List<string> lstChild = new List<string>();
                // The branch scope is picked in this order: league mode, then an area operator
                // with an area number, then branch 0000, and otherwise the login branch alone.
                if (Gvar.IsBranchLeague)//连锁经营
                {
                    var mm = db.t_bd_branch_info.Where(a => a.trade_type != "5" && (a.branch_header == CurrentBranchNo || a.branch_no == CurrentBranchNo));
                    var IQmm = mm.Select(a => a.branch_no);
                    // When no branch rows match, lstChild stays empty, and the branch filter below
                    // then returns no operators.
                    if (IQmm.Any())
                        lstChild = IQmm.ToList();
                }
                else if (isAreaOper && !string.IsNullOrEmpty(CurrentAreaNo.Trim()))//自收自支
                {
                    var mm = db.t_bd_branch_info.Where(a => a.trade_type != "5" && a.branch_clsno == CurrentAreaNo.Trim());
                    var IQmm = mm.Select(a => a.branch_no);
                    if (IQmm.Any())
                        lstChild = IQmm.ToList();
                }
                else if (CurrentBranchNo == "0000")
                {
                    var mm = db.t_bd_branch_info.Where(a => a.trade_type != "5" && a.trade_type != "1" && (a.branch_header == CurrentBranchNo || a.branch_no == CurrentBranchNo));
                    var IQmm = mm.Select(a => a.branch_no);
                    if (IQmm.Any())
                        lstChild = IQmm.ToList();

                }
                else
                {
                    lstChild.Add(CurrentBranchNo);
                }
                // Each returned operator's branch_no must be one of the collected branch numbers.
                lstFilter.Add(e => lstChild.Contains(e.branch_no));
            }
            // Unlike the visit subject queries, this call passes no paging arguments; oper_id is
            // the ordering key, and oper_id and mobile are copied untrimmed.
            var q = base.Repository.Query<t_sys_operator, string>(lstFilter, e => e.oper_id, true).Select(o => new OperDTO()
            {
                id = o.oper_id,
                name = o.oper_name.Trim(),
                mobile = o.mobile
            });
            return q.ToList();
        }
    }
}
