/*
 * Builds a filtered, optionally paged list of open branches for a selector, narrowed by a text
 * search, by area or by the logged-in branch, and by trade-type include and exclude lists. Each
 * filter is added to one query over the branch table. A left join then adds each branch's apply
 * branch. The total is counted before paging, and the query runs only when the list is built.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SOAppService: BaseFSBusinessAppService<SOMasterDTO, SODetailDTO, SOOrderDTO, SOItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {


        /// <summary>
        /// Missing keys default to an empty string. pageIndex is 1-based: index 2 with size 20
        /// skips 20 rows and takes 20. Paging applies only when both values are given.
        /// </summary>
        public List<BranchDTO> MoQueryBranches(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            string specialPara = queryParams.ContainsKey("specialPara") ? queryParams["specialPara"] : "";
            // query is converted with ToObject<string>(), while the other entries are assigned
            // from the dynamic value directly.
            string query = queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "";
            string contrainTradeTypes = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"] : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            string currentOperId = queryParams.ContainsKey("currentOperId") ? queryParams["currentOperId"] : "";
            //参数关系
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");
            // Both settings are read as strings with defaults "3" and "0", and are compared as
            // strings below.
            var hq_wholesale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");

            // Branches with IsClose equal to "1" are excluded before any other filter.
            var queryDto = Repository.t_bd_branch_info.Where(b=>b.IsClose!="1");
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // The search text is trimmed and matched as a substring of either the branch
                // number or the branch name.
                queryDto = queryDto.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            // Area mode keeps branches of the given class. It then drops any branch whose first
            // four characters equal the number of a trade-type "1" branch, or of a branch headed
            // by one.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                queryDto = queryDto.Where(e => e.branch_clsno == areaNo.Trim());
                queryDto = queryDto.Where(e =>
                    !Repository.t_bd_branch_info.Where(tb => tb.trade_type == "1").Select(tb => tb.branch_no)
                        .Contains(e.branch_no.Substring(0, 4))
                    && !Repository.t_bd_branch_info
                        .Where(tb2 => Repository.t_bd_branch_info.Where(tb3 => tb3.trade_type == "1").Select(tb3 => tb3.branch_no)
                            .Contains(tb2.branch_header))
                        .Select(tb2 => tb2.branch_no)
                        .Contains(e.branch_no.Substring(0, 4)));

            }
            else
            {
                // A login branch other than "0000" sees only branches whose first four characters
                // equal it, so login "0102" matches "010201".
                if (loginBranchNo.Trim() != "0000")
                {

                    // When the login trade type and both settings are all "1", branches whose
                    // header is the login branch are also kept.
                    if (loginTradeType=="1"&&adm_customer_type=="1"&&hq_wholesale=="1")
                    {
                        queryDto = queryDto.Where(
                            e =>
                                e.branch_no.Substring(0,4) == loginBranchNo.Trim() || e.branch_header ==
                                loginBranchNo.Trim());
                    }
                    else
                    {
                        queryDto = queryDto.Where(
                            e =>
                                e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                    }


                }
                else
                {
                    //不管门店的参数控制了，也就是不管是供货还是统配，总部下去的单据，也可以只下去分公司和门店
                    //如果是统配给单店负责
                    if (hq_wholesale == "0")
                    {
                        // Under login "0000", branches are limited to numbers starting with it
                        // only when hq_wholesale is "0". Otherwise no branch restriction is added.
                        queryDto = queryDto.Where(t => t.branch_no.StartsWith(loginBranchNo));
                    }

                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // tradeType is pipe-separated, so "1|3" keeps trade types 1 and 3.
                var constrainsArray = contrainTradeTypes.Split('|').ToList();
                queryDto = queryDto.Where(s => constrainsArray.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var filterArray = filterTradeType.Split('|').ToList();
                // The first clause ends in "|| true", so only the exclusion applies. Rows survive
                // when a branch with the same trimmed number has a trade type outside filterArray.
                queryDto = (from q1 in queryDto
                    join r in Repository.t_bd_branch_info.Where(t =>
                        (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !filterArray.Contains(t.trade_type))
                        on q1.branch_no.Trim() equals r.branch_no.Trim()
                    select q1);
            }
            // GroupJoin with DefaultIfEmpty forms a left join, so branches without a matching
            // apply branch are still returned.
            var okQuery = queryDto
                .GroupJoin(
                    Repository.t_bd_branch_info.Where(s=>s.apply_branch_no != ""&& s.apply_branch_no!=null),
                    t => t.apply_branch_no,
                    l1 => l1.branch_no,
                    (t, left1) => new { t = t, left1 = left1 })
                .SelectMany(
                    joined =>
                        joined.left1.DefaultIfEmpty(),
                    (joined, l1) =>
                        new BranchDTO
                        {
                            id = joined.t.branch_no,
                            name = joined.t.branch_name,
                            man = joined.t.branch_man,
                            tel = joined.t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        });
            // Counting before Skip/Take makes total cover every match, not just the current page.
            total = okQuery.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Ordering by id is applied only when paging, which gives Skip/Take a stable
                // order.
                okQuery = okQuery.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return okQuery.ToList();
        }
    }
}
