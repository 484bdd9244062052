/*
 * Searches open branch records whose number contains the given text. It narrows them by area, by
 * the caller's branch or by operator, and then by trade types to include or exclude, and pairs
 * each result with its apply branch. The filters build up one query that runs once, at the closing
 * ToList; the chain-member list is read eagerly before it is used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO,
        BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// chainStoreType chooses between two chain filters; any value other than "0" or "1" adds
        /// no chain filter.
        /// </summary>
        public List<BranchDTO> QueryBranchById(string id, string loginTradeType, string tradeType,
            string filterTradeType,
            string clsNo, string branchNo, bool isArea, string areaNo, string currentOperId, string chainStoreType = "0")
        {
            // This system value, with "3" as fallback, is used only to widen the branch filter for
            // logins of trade type "1".
            var chainCustomerType = _sysSetSrv.GetSystemValByVarId("adm_customer_type","3");
            // A blank or whitespace-only id returns null rather than an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }
            // Contains makes this a substring match: id "01" matches both "0101" and "1001".
            var q = Repository.t_bd_branch_info
                .Where(b => b.IsClose != "1" && b.branch_no.Contains(id.Trim()));
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                q = q.Where(b => b.branch_clsno == areaNo.Trim());
                // 获取连锁成员
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                    .Select(e => e.branch_no).ToList();
                // A branch is a chain member when the first four characters of its number are the
                // number of a trade type "1" branch; for example, "00120003" counts when "0012" is
                // such a branch.
                switch (chainStoreType)
                {
                    // 0, 全部， 1， 我的连锁
                    case "1":
                        q = q.Where(e => e.branch_header=="0000" && e.trade_type!="1" &&
                                         !chainStoreBranches.Contains(e.branch_no.Substring(0,4)));
                        break;
                    case "0":
                        q = q.Where(e => e.branch_header=="0000" || chainStoreBranches.Contains(e.branch_no.Substring(0,4)));
                        break;
                }
            }
            else if (branchNo.Trim() != "0000")
            {
                // A caller branch other than "0000" limits results to numbers starting with it;
                // when both values are "1", branches it heads are kept too.
                if (loginTradeType == "1" && chainCustomerType=="1")
                {
                    q = q.Where(b =>
                        b.branch_no.Substring(0, 4) == branchNo.Trim() || b.branch_header == branchNo.Trim());
                }
                else
                {
                    q = q.Where(b => b.branch_no.Substring(0, 4) == branchNo.Trim());
                }
            } else if (currentOperId!="1001")
            {
                // 获取连锁成员
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1")
                    .Select(e => e.branch_no).ToList();
                // This is the same chain filter as in the area case, applied to "0000" callers
                // other than operator "1001", who get no chain filter.
                switch (chainStoreType)
                {
                    // 0, 全部， 1， 我的连锁
                    case "1":
                        q = q.Where(e => e.branch_header=="0000" && e.trade_type!="1" &&
                                         !chainStoreBranches.Contains(e.branch_no.Substring(0,4)));
                        break;
                    case "0":
                        q = q.Where(e => e.branch_header=="0000" || chainStoreBranches.Contains(e.branch_no.Substring(0,4)));
                        break;
                }
            }

            if (!string.IsNullOrEmpty(tradeType))
            {
                // tradeType is a '|'-separated list of types to keep; for example, "1|2" keeps
                // types 1 and 2.
                var arr = tradeType.Split('|').ToList();
                q = q.Where(s => arr.Contains(s.trade_type));
            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // The join keeps a branch only when a record with the same trimmed number has a
                // trade type outside the '|'-separated list.
                q = q.Join(Repository.t_bd_branch_info.Where(e =>
                            (!filterTradeType.Contains("5") && e.branch_no.Trim().Length == 4 || true)
                            && !arr.Contains(e.trade_type)),
                    q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // This is a left join on apply_branch_no: a branch with no matching apply branch is
            // still returned, with empty apply fields.
            var x = q.GroupJoin(Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null),
                     p => p.apply_branch_no, b => b.branch_no, (p, left1) => new
                     {
                         p,
                         left1
                     }).SelectMany(t => t.left1.DefaultIfEmpty(), (t, l1) => new BranchDTO
                     {
                         id = t.p.branch_no,
                         name = t.p.branch_name,
                         man = t.p.branch_man,
                         tel = t.p.branch_tel,
                         apply_branch_no = l1.branch_no,
                         apply_branch_name = l1.branch_name
                     });

            return x.ToList();
        }

    }
}
