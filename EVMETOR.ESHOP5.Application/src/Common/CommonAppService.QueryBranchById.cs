/*
 * Searches open branches by a fragment of their number and returns each match with its apply
 * branch. Depending on area, login branch and operator, it narrows the results to one area, one
 * branch group or chain-store groupings, then applies trade-type include and exclude lists.
 * Everything stays an IQueryable and runs once at the final ToList. The only earlier query is the
 * list of trade-type-"1" branch numbers.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.PublicComponent;
using Evmetor.Payments;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Net.Http;
using System.Web;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 根据网点编号自动查询对应的网点信息,返回[branch_no,branch_name]
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0",string isRptQuery = "0", string queryType = "")
        {
            // A blank or whitespace-only id returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            // Matching is a substring test, so id "01" finds both "0102" and "1001".
            IQueryable<t_bd_branch_info> result = Repository.t_bd_branch_info.Where(b => (
            b.IsClose != "1" &&
            b.branch_no.Contains(id.Trim())));

            // Only one of the three scoping blocks applies: the area filter comes first, then the
            // login branch, then the operator check.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                result = result.Where(b => b.branch_clsno == areaNo.Trim());

                // Loads the numbers of every trade-type-"1" branch into memory, and the filters
                // below compare branch-number prefixes against them.
                List<string> chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    case "1":
                        // Mode "1" keeps top-level branches (header "0000") that are not type "1"
                        // and whose four-character prefix is not a type-"1" branch number; for
                        // example, "010203" is dropped when "0102" is type "1".
                        result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        // Mode "0" keeps top-level branches plus any branch whose prefix is a
                        // type-"1" branch number; any other mode applies no chain filter.
                        result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    default:
                        break;
                }               
            }
            else if (branchNo.Trim() != "0000")
            {
                // For login trade type "1", this keeps branches whose prefix is the login branch
                // or whose header is the login branch.
                if (loginTradeType == "1")
                {
                    result = result.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim());
                }
                else if (isRptQuery == "0")//判断 是否从科目表中查询网点
                {
                    result = result.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                }
                else
                {
                    // Looks up the header of the given branch, then keeps branches whose header
                    // prefix or number prefix equals that header.
                    IQueryable<string> ls = Repository.t_bd_branch_info.Where(b => b.branch_no == branchNo.Trim()).Select(b => b.branch_header);
                    result = result.Where(e => ls.Contains(e.branch_header.Substring(0, 4)) || ls.Contains(e.branch_no.Substring(0, 4)));
                }            
            }
            else if (currentOperId != "1001")
            {
                // With branch "0000", every operator except "1001" gets the same chain-store
                // filter; "1001" keeps all matches.
                List<string> chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();

                switch (chainStoreType)
                {
                    case "1":
                        result = result.Where(e => e.branch_header == "0000" && e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    case "0":
                        result = result.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                    default:
                        break;
                }
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // The list is pipe-separated, so "1|5" keeps types "1" and "5".
                var arr = tradeType.Split('|').ToList();
                result = result.Where(s => arr.Contains(s.trade_type));
            }
            //添加排除网点类型查询
            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = (filterTradeType.Split('|')).ToList();
                result = result.Where(s => !arr.Contains(s.trade_type));
            }
            //添加按网点类型查询
            if (!string.IsNullOrEmpty(queryType))
            {
                // This is ANDed with the lists above, so a queryType outside tradeType gives no
                // rows.
                result = result.Where(s => s.trade_type == queryType.Trim());
            }


            // This is a substring test, so "15" also triggers it. Only this path sorts by branch
            // number.
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                result = from b in result
                         join b1 in Repository.t_bd_branch_info on b.branch_no equals b1.branch_no
                         where b1.trade_type != "8" && b1.trade_type != "6"
                         orderby b.branch_no
                         select b;
            }
            // Only rows with a non-empty apply_branch_no can serve as apply branches in the join
            // below.
            var b1s = from s in Repository.t_bd_branch_info
                      where s.apply_branch_no != "" && s.apply_branch_no != null
                      select s;
            // This is a left join, so a branch with no matching apply branch is still returned,
            // with empty apply fields.
            var ss = from p in result
                     join b in b1s on p.apply_branch_no equals b.branch_no into left1
                     from l1 in left1.DefaultIfEmpty()
                     select new BranchDTO()
                     {
                         id = p.branch_no,
                         name = p.branch_name,
                         man = p.branch_man,
                         tel = p.branch_tel,
                         apply_branch_no = l1.branch_no,
                         apply_branch_name = l1.branch_name
                     };
            // The whole composed query runs here.
            return ss.ToList();

        }
    }
}
