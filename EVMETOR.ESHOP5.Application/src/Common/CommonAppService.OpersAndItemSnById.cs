/*
 * Both queries read operators and item serial numbers through the shared Repository by collecting
 * filter expressions in a list and passing that list to Repository.Query, then projecting the
 * results into DTOs. QueryOpers restricts operators by text, by status and by the branches visible
 * to the logged-in operator, using values read from PublicComponent.GlobalContext.Gvar.
 * QueryItemSnById matches serial numbers by substring and joins each one to its item record.
 */
using Microsoft.CSharp.RuntimeBinder;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Returns one page of operators as id/name pairs; the filters in lr are applied together,
        /// and total receives the count from Repository.Query.
        /// </summary>
        public List<OperDTO> QueryOpers(string query, string operType, int? pageIndex, int? pageSize, out int total)
        {
            var lr = new List<Expression<Func<t_sys_operator, bool>>>();
            // A query that is empty or only whitespace adds no text filter.
            if (!string.IsNullOrEmpty(query.Trim()))
            {
                // Matches when the trimmed text occurs anywhere in either the operator id or the
                // operator name.
                lr.Add(e => e.oper_id.Contains(query.Trim()) || e.oper_name.Contains(query.Trim()));
            }

            // Only the presence of operType is checked, so any non-empty value removes the status
            // filter; its content is not otherwise used.
            if (operType == null || string.IsNullOrEmpty(operType)) {
                lr.Add(e => e.oper_status != ("停用"));
            }

            // When the login operator id equals "1001", no branch filter is added and operators of
            // every branch are returned.
            if(PublicComponent.GlobalContext.Gvar.OperId!="1001")
            { 
                
               
                    var repo = new EvmetorRepository();
                    var CurrentBranchNo = PublicComponent.GlobalContext.Gvar.LoginBranchNo;
                    var IsAreaOper = PublicComponent.GlobalContext.Gvar.IsAreaOper;
                    var CurrentAreaNo = PublicComponent.GlobalContext.Gvar.CBranchAearNo;
                    var lstChild = new List<string>();
                    // Exactly one of the following cases fills lstChild.
                    if (PublicComponent.GlobalContext.Gvar.IsBranchLeague)
                    {
                        // League login: the current branch and branches whose header is the
                        // current branch, excluding trade_type "5".
                        var RetultLeagueIsXF = repo.t_bd_branch_info.Where(a => a.trade_type != "5" && (a.branch_header == CurrentBranchNo || a.branch_no == CurrentBranchNo)).Select(a => a.branch_no);
                        if (RetultLeagueIsXF.Any()) {
                            lstChild = RetultLeagueIsXF.ToList();
                        }
                    }
                    else
                    {
                        // Area operator with a non-blank area number: every branch whose
                        // branch_clsno equals that number, excluding trade_type "5".
                        if (IsAreaOper && !string.IsNullOrEmpty(CurrentAreaNo.Trim()))
                        {
                            var Result = repo.t_bd_branch_info.Where(a => a.trade_type != "5" && a.branch_clsno == CurrentAreaNo.Trim()).Select(a => a.branch_no);
                            if (Result.Any())
                            {
                                lstChild = Result.ToList();
                            }
                        }
                        else
                        {
                            // Branch "0000" gets itself and the branches it heads, excluding trade
                            // types "5" and "1"; any other branch sees only itself.
                            if (CurrentBranchNo == "0000")
                            {
                                var Result = repo.t_bd_branch_info.Where(a => (a.trade_type != "5" && a.trade_type != "1") && (a.branch_header == CurrentBranchNo || a.branch_no == CurrentBranchNo)).Select(a => a.branch_no);
                                if (Result.Any())
                                {
                                    lstChild = Result.ToList();
                                }
                            }
                            else
                            {
                                lstChild.Add(CurrentBranchNo);
                            }
                        }
                    }

                // If no branch matched, lstChild stays empty and this filter rejects every
                // operator, giving an empty page.
                lr.Add(e => lstChild.Contains(e.branch_no));
            }
            IQueryable<t_sys_operator> result = Repository.Query<t_sys_operator, string>(lr, e => e.oper_id, true, pageIndex, pageSize, out total);
            IQueryable<OperDTO> dtos = result.Select(e => new OperDTO()
            {
                id = e.oper_id,
                name = e.oper_name.Trim()
            });
            return dtos.ToList();
        }



        /// <summary>
        /// 根据串码获取物料
        /// </summary>
        /// <param name="id">串码</param>
        /// <returns></returns>
        public List<ItemSnDTO> QueryItemSnById(string id)
        {
            // A blank id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            var result = new List<Expression<Func<t_im_item_sn, bool>>>();
            result.Add(e => e.item_sn.Contains(id.Trim()));
            IQueryable<t_im_item_sn> result1 = Repository.Query<t_im_item_sn, string>(result, e => e.item_no, true);
            // GroupJoin with DefaultIfEmpty acts as a left join, so serial rows without a matching
            // item record are still kept in the result.
            IQueryable<ItemSnDTO> dtos = result1.GroupJoin(Repository.t_bd_item_info, sn => sn.item_no, i => i.item_no, (sn, left1) => new { sn, left1 }).SelectMany(@t => @t.left1.DefaultIfEmpty(), (@t, item) => new { @t, item }).Select(@t => new ItemSnDTO()
            {
                id = @t.@t.sn.item_sn,
                item_name = @t.item.item_name,
                item_no = @t.item.item_no
            });
            return dtos.ToList();
        }
    }
}
