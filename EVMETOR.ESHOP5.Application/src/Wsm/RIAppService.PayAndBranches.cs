/*
 * Supplies two services to the warehouse sheet service: paying after approval, which is handed to
 * the wholesale order service, and a filtered, optionally paged branch lookup. The lookup reads
 * string options from a dynamic parameter dictionary, with a missing key treated as empty. It
 * combines those options with two system settings and the login branch, and builds one deferred
 * query over the branch table. The query runs only when the total is counted and again when the
 * result list is built.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RIAppService : BaseFSBusinessAppService<RIMasterDTO, RIDetailDTO, RIOrderDTO, RIItemDTO, BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// 单据审核后支付：与批发订单相同，生成并审核一张按单收付款单，累加单据的已付金额
        /// </summary>
        public bool PayMoneyAfterApprove(string sheet_no, string pay_type, decimal pay_money, string operId, ref string err, ref decimal payMoney)
        {
            // The called method's last parameter is out, so payMoney is always overwritten by it
            // rather than added to.
            return new SOAppService().PayMoneyAfterApprove(sheet_no, pay_type, pay_money, operId, ref err, out payMoney);
        }

      public List<BranchDTO> MoQueryBranches(bool isArea, string areaNo, Dictionary<string, dynamic> queryParams, int? pageIndex, int? pageSize, out int total)
        {
            string query = (queryParams.ContainsKey("specialPara") ? queryParams["specialPara"] : "");
            // Only "query" goes through ToObject<string>(); the other keys are cast from the
            // dynamic value directly.
            string query2 = (queryParams.ContainsKey("query") ? queryParams["query"].ToObject<string>() : "");
            string contrainTradeTypes = queryParams.ContainsKey("tradeType") ? queryParams["tradeType"] : "";
            string filterTradeType = queryParams.ContainsKey("filterTradeType") ? queryParams["filterTradeType"] : "";
            string loginBranchNo = queryParams.ContainsKey("loginBranchNo") ? queryParams["loginBranchNo"] : "";
            string loginTradeType = queryParams.ContainsKey("loginTradeType") ? queryParams["loginTradeType"] : "";
            string currentOperId = queryParams.ContainsKey("currentOperId") ? queryParams["currentOperId"] : "";


            // Both settings are compared as strings later, falling back to "3" and "0" when unset.
            var adm_customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");
            var hq_wholesale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            // Closed branches (IsClose "1") are never returned, whatever the other options.
            var linqSearch = Repository.t_bd_branch_info.Where(b => b.IsClose != "1");
            if (!string.IsNullOrEmpty(query2.Trim()) && !string.IsNullOrWhiteSpace(query2.Trim()))
            {
                linqSearch = linqSearch.Where(e => e.branch_no.Contains(query2.Trim()) || e.branch_name.Contains(query2.Trim()));
            }

            // Area mode keeps the area's branches, then drops any whose first four characters
            // equal a trade-type "1" branch's code, or the code of a branch headed by one.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                linqSearch = linqSearch.Where(e => e.branch_clsno == areaNo.Trim());

                linqSearch = linqSearch
                    .Where(e => !Repository.t_bd_branch_info.Where(tb => tb.trade_type == "1").Select(tb => tb.branch_no)
                        .Contains(e.branch_no.Substring(0, 4))
                        && !Repository.t_bd_branch_info.Where(tb2 => Repository.t_bd_branch_info.Where(tb3 => tb3.trade_type == "1").Select(tb3 => tb3.branch_no)
                            .Contains(tb2.branch_header)).Select(tb2 => tb2.branch_no)
                        .Contains(e.branch_no.Substring(0, 4)));
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // Outside head office, branches sharing the login code's 4-character prefix are
                // kept, e.g. login "0102" keeps "0102001". If all three values are "1", branches
                // whose header is the login branch are kept too.
                if (loginTradeType == "1" && adm_customer_type == "1" && hq_wholesale == "1")
                {
                    linqSearch = linqSearch.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                }
                else
                {
                    linqSearch = linqSearch.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // At head office ("0000") only hq_wholesale "0" restricts by prefix; otherwise
                // every open branch remains.
                if (hq_wholesale=="0")
                {
                    linqSearch = linqSearch.Where(t => t.branch_no.StartsWith(loginBranchNo));

                }


            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                // A pipe-separated whitelist, e.g. "1|2", keeps only those trade types.
                var type = contrainTradeTypes.Split(new[] { '|' }).ToList();
                linqSearch = linqSearch.Where(s => type.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var type = filterTradeType.Split(new[] { '|' }).ToList();
                // The first clause always evaluates true, so this excludes only the listed trade
                // types. The join on trimmed codes then keeps branches present in that set.
                var filterBranches = Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !type.Contains(t.trade_type));
                linqSearch = linqSearch.Join(filterBranches,
                    q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(),
                    (q1, r) => q1);
            }

            var linqSearch2 = Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null);
            // A left join on apply_branch_no, so branches without a matching applying branch are
            // still returned, with the apply fields left empty.
            var linqSearch3 = linqSearch.GroupJoin(linqSearch2,
                t => t.apply_branch_no, b => b.branch_no,
                (t, left1) => new { t = t, left1 = left1 }).SelectMany(a => a.left1.DefaultIfEmpty(), (h, l1) => new BranchDTO()
                {
                    id = h.t.branch_no,
                    name = h.t.branch_name,
                    man = h.t.branch_man,
                    tel = h.t.branch_tel,
                    apply_branch_no = l1.branch_no,
                    apply_branch_name = l1.branch_name
                });

            // The total is counted before paging, so it reflects every match.
            total = linqSearch3.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // Pages are 1-based, so pageIndex 3 with pageSize 20 skips 40 rows. Ordering by id
                // is applied only when paging.
                linqSearch3 = linqSearch3.OrderBy(i => i.id).Skip(pageSize.Value * (pageIndex.Value - 1)).Take(pageSize.Value);
            }

            return linqSearch3.ToList();

        }
    }
}
