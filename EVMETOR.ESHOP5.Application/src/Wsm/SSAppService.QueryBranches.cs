/*
 * Builds and runs one filtered query over open branches and returns them as BranchDTO rows, each
 * left-joined to its apply branch. Two system settings, the customer type and head-office
 * wholesale flag, are read first and decide how widely a login outside "0000" may see. Filters are
 * stacked in order on one deferred query: search text, class prefix, then area, login or
 * chain-store scope, then trade-type include and exclude lists. Only the chain-store branch list,
 * the total count and the final page hit the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Domain.Wsm;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using System.Xml.Serialization;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class SSAppService : BaseFSBusinessAppService<SSMasterDTO, SSDetailDTO, SSOrderDTO, SSItemDTO,
        BaseBarcodeQtyDTO, t_wm_sheet_master, t_wm_sheet_detail>
    {
        /// <summary>
        /// query, clsNo and loginBranchNo are trimmed before any null test, so they must not be
        /// null; areaNo must also be non-null when isArea is true.
        /// </summary>
        public List<BranchDTO> QueryBranches(string loginBranchNo, string loginTradeType, bool isArea, string areaNo,string clsNo, string contrainTradeTypes, string filterTradeTypes, string query, int? pageIndex, int? pageSize, out int total, string currentOperId, string chainStoreType = "0")
        {
            string customer_type = _sysSetSrv.GetSystemValByVarId("adm_customer_type", "3");
            string hq_wholesale = _sysSetSrv.GetSystemValByVarId("hq_wholesale", "0");
            total = 1;
            var data = Repository.t_bd_branch_info.Where(b =>b.IsClose != "1");
            // Whitespace-only text trims to empty and adds no filter; otherwise a branch matches
            // if its number or its name contains the trimmed text.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                data = data.Where(e => e.branch_no.Contains(query.Trim()) || e.branch_name.Contains(query.Trim()));
            }
            if(!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                data = data.Where(e => e.branch_clsno.StartsWith(clsNo.Trim()));
            }
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                // Keeps branches whose class number begins with the area, e.g. areaNo "01" keeps
                // class "0105" but not "0201".
                data = data.Where(e => e.branch_clsno.Substring(0, areaNo.Trim().Length) == areaNo.Trim());
                //获取商管或加盟总部下面的 总部或连锁管理组 的所有连锁门店
                var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                // Any chainStoreType other than "1" or "0" leaves the area result unfiltered by
                // header or chain.
                switch (chainStoreType)
                {
                    case "1":
                        // Case "1" keeps branches headed by "0000" that are not themselves trade
                        // type "1" and whose first four digits are not a trade-type-"1" branch
                        // number.
                        data = data.Where(e => e.branch_header == "0000" && (e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                        break;
                    case "0":
                        // Case "0" keeps branches headed by "0000" plus every branch whose
                        // four-digit prefix is a trade-type-"1" branch.
                        data = data.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                        break;
                }
            }
            else if (loginBranchNo.Trim() != "0000")
            {
                // A trade-type-"1" login also sees branches it heads, but only when both settings
                // are "1"; otherwise it sees only numbers prefixed by its own.
                if (loginTradeType == "1" && customer_type == "1" && hq_wholesale == "1")
                {
                    data = data.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim() || e.branch_header == loginBranchNo.Trim());
                }
                else
                {
                    data = data.Where(e => e.branch_no.Substring(0, 4) == loginBranchNo.Trim());
                }
            }
            else
            {
                // Operator "1001" skips the chain-store filter and sees every head-office branch.
                if (currentOperId != "1001")
                {
                    //连锁相关的商户判断
                    var chainStoreBranches = Repository.t_bd_branch_info.Where(e => e.trade_type == "1").Select(e => e.branch_no).ToList();
                    switch (chainStoreType)
                    {
                        case "1":
                            data = data.Where(e => e.branch_header == "0000" && (e.trade_type != "1" && !chainStoreBranches.Contains(e.branch_no.Substring(0, 4))));
                            break;
                        case "0":
                            data = data.Where(e => e.branch_header == "0000" || chainStoreBranches.Contains(e.branch_no.Substring(0, 4)));
                            break;
                    }
                }
                //登录者只能看到自己的属下
                if (hq_wholesale == "0")
                {
                    data = data.Where(t => t.branch_no.StartsWith(loginBranchNo));
                }
            }
            if (!string.IsNullOrEmpty(contrainTradeTypes))
            {
                var arr = contrainTradeTypes.Split('|').ToList();
                // The pipe list is an allow-list of trade types, e.g. "1|3" keeps types 1 and 3
                // only.
                data = data.Where(s => arr.Contains(s.trade_type));
            }
            if (!string.IsNullOrEmpty(filterTradeTypes))
            {
                var arr = filterTradeTypes.Split('|').ToList();
                // The join on trimmed numbers drops every branch whose trade type is in the pipe
                // list.
                data = data.Join(Repository.t_bd_branch_info.Where(t => (!contrainTradeTypes.Contains("5") && t.branch_no.Trim().Length == 4 || true) && !arr.Contains(t.trade_type)),
                    q1 => q1.branch_no.Trim(), r => r.branch_no.Trim(), (q1, r) => q1);
            }

            // GroupJoin with DefaultIfEmpty is a left join, so branches with no matching apply
            // branch are still returned.
            var result = data.GroupJoin(
                Repository.t_bd_branch_info.Where(s => s.apply_branch_no != "" && s.apply_branch_no != null),
                t => t.apply_branch_no, b => b.branch_no,
                (t, left1) => new { t = t, left1 = left1 }).SelectMany(
                    h => h.left1.DefaultIfEmpty(),
                        (h, l1) => new BranchDTO
                        {
                            id = h.t.branch_no,
                            name = h.t.branch_name,
                            man = h.t.branch_man,
                            tel = h.t.branch_tel,
                            apply_branch_no = l1.branch_no,
                            apply_branch_name = l1.branch_name
                        });
            // The total counts every matching row before paging, replacing the initial value of 1.
            total = result.Count();
            if (pageIndex.HasValue && pageSize.HasValue)
            {
                // pageIndex is 1-based: index 3 and size 20 skip 40 rows and take 20; unpaged
                // results carry no ordering.
                result = result.OrderBy(i => i.id).Skip((pageSize.Value) * (pageIndex.Value - 1)).Take(pageSize.Value);
            }
            return result.ToList();
        }
    }
}
