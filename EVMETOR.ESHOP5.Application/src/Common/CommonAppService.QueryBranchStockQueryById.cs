/*
 * Returns the open branches whose branch number contains the given id, each with its name,
 * manager, telephone and the branch named by its apply_branch_no. The query is narrowed in stages:
 * by area or by the caller's branch scope, then by trade types to keep or drop, then by the parent
 * branch's trade type when type 5 is requested. Nothing runs until ToList at the end.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Domain.Core;
using System.Data;
using Gma.QrCodeNet.Encoding;
using Gma.QrCodeNet.Encoding.Windows.Render;


namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        public List<BranchDTO> QueryBranchStockQueryById(string id, bool isBranchLeague, string tradeType, string filterTradeType, string clsNo, string branchNo, bool isArea, string areaNo)
        {
            // A blank or whitespace-only id yields null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim()))
            {
                return null;
            }

            var query = from b in Repository.t_bd_branch_info
                        where b.IsClose != "1" && b.branch_no.Contains(id.Trim())
                        select b;

            // The area filter wins over the branchNo scope. It keeps head-office branches in that
            // area class, excluding trade type 1.
            if (isArea && !string.IsNullOrEmpty(areaNo.Trim()))
            {
                query = from b in query
                        where b.branch_clsno == areaNo.Trim() && b.branch_header == "0000" && b.trade_type != "1"
                        select b;
            }
            else if (branchNo.Trim() != "0000")
            {
                // With this config at "1", a non-head-office caller may see branches outside its
                // own four-character prefix.
                if (ConfigManager.GetDBConfig<string>("Look_Other_Stock", null) == "1")
                {
                    if (isBranchLeague)
                    {
                        // Example: branchNo "0012" keeps "0012…" branches and any branch whose
                        // header is "0012".
                        query = from e in query where e.branch_no.Substring(0, 4) == branchNo.Trim() || e.branch_header == branchNo.Trim() select e;
                    }
                    else
                    {
                        query = from e in query where e.branch_header == "0000" && e.branch_no.Substring(0, 4) != "0000" select e;
                    }
                }
                else
                {
                    query = from b in query
                            where b.branch_no.Substring(0, 4) == branchNo.Trim()
                            select b;
                }
            }
            else
            {
                // Head-office caller "0000" sees head-office branches except trade type 1.
                query = from e in query where e.branch_header == "0000" && e.trade_type != "1" select e;
            }

            // 过滤营业网点
            if (!string.IsNullOrEmpty(tradeType))
            {
                var arr = tradeType.Split('|').ToList();
                // Matching is exact per '|' element: "2|5" keeps types "2" and "5" only.
                query = query.Where(s => arr.Contains(s.trade_type));

            }

            if (!string.IsNullOrEmpty(filterTradeType))
            {
                var arr = filterTradeType.Split('|').ToList();
                // This runs after the keep list, so a type in both lists is dropped.
                query = query.Where(s => !arr.Contains(s.trade_type));

            }

            //特殊处理营业网点5及6代营
            if (!string.IsNullOrEmpty(tradeType) && tradeType.Contains("5"))
            {
                // The check is a substring test, so "15" also triggers it. The inner join drops
                // rows with no branch matching their first four characters. Only this path sorts.
                query = from b in query
                        join b1 in Repository.t_bd_branch_info on b.branch_no.Substring(0, 4) equals b1.branch_no
                        where (b1.trade_type != "8" && b1.trade_type != "5" && b1.trade_type != "6")
                        orderby b.branch_no
                        select b;
            }

            // This is a left join: the apply_branch fields are null when no matching branch has a
            // non-empty apply_branch_no.
            var queryExpr = from p in query
                            join b in (from s in Repository.t_bd_branch_info
                                       where s.apply_branch_no != "" && s.apply_branch_no != null
                                       select s)
                            on p.apply_branch_no equals b.branch_no into left1
                            from l1 in left1.DefaultIfEmpty()
                            select new BranchDTO
                            {
                                id = p.branch_no,
                                name = p.branch_name,
                                man = p.branch_man,
                                tel = p.branch_tel,
                                apply_branch_no = l1.branch_no,
                                apply_branch_name = l1.branch_name,
                            };

            return queryExpr.ToList();
        }

    }
}
