/*
 * Looks up member card records whose card id contains the given text, narrows them step by step,
 * and returns each one's id, name, card number and phone. Card type and status filters are added
 * first. Then, depending on the area and branch settings, the results are limited to the card
 * types of the login area or branch, or to the branches the operator is granted. Each step
 * composes the same deferred query, and it is only run once, in the final projection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EVMETOR.ESHOP5.Infrastructure;
using System.Data.Entity;

namespace EVMETOR.ESHOP5.Application.Common
{
    using Core;
    using Domain.Core;
    using Entity;
    using System.Data.Entity.SqlServer;
    using System.Linq.Expressions;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Security.Cryptography;
    using System.Web;
    public partial class CommonAppService : BaseAppService
    {


        /// <summary>
        /// 根据会员卡号，查询会员信息接口（会员卡号）
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cardType"></param>
        public List<VipInfoDTO> QueryVipInfoById(string id, string cardType,string branchNo, bool isAreaLogin, string areaNo,
            string vipManageByArea, string loginBranchNo, string operId, string menuType, string isVipOnly,string card_status, string filter_card_status)
        {
            // id must not be null. An empty or blank id returns null, not an empty list.
            if (string.IsNullOrEmpty(id.Trim())) return null;

            // This is a substring match, so "123" also finds "A12345".
            var result = Repository.t_rm_vip_info.Where(b => b.card_id.Contains(id.Trim()));

            if (!string.IsNullOrEmpty(cardType))
                result = result.Where(b => b.card_type.Contains(cardType));

            if (card_status != null && !string.IsNullOrEmpty(card_status.Trim()))
                result = result.Where(e => card_status.Trim().Contains(e.card_status.Trim()));

            if (filter_card_status != null && !string.IsNullOrEmpty(filter_card_status.Trim()))
                result = result.Where(e => !filter_card_status.Trim().Contains(e.card_status.Trim()));

            // Area scoping applies only when vipManageByArea is "1", and it is skipped for branch
            // "0000" logging in without an area.
            if (vipManageByArea == "1" && !(loginBranchNo == "0000" && !isAreaLogin))
            {
                //将筛选的折扣类型id添加到此集合中
                List<string> typeids = new List<string>();
                bool queryok = false;

                if (isAreaLogin)
                {
                    // Only the first two characters of areaNo are compared with branch_clsno, so
                    // areaNo needs at least two characters.
                    areaNo = areaNo.Substring(0, 2);

                    // Types bound to this area are used first; the "ALL" types are used only when
                    // there are none.
                    IQueryable<t_rm_vip_type> vipTypes = Repository.t_rm_vip_type.Where(e => e.branch_clsno != "ALL" && e.branch_clsno == areaNo);
                    if (vipTypes != null && vipTypes.Any())
                    {
                        queryok = true;
                        typeids.AddRange(vipTypes.Select(e => e.type_id));
                    }
                    else
                    {
                        vipTypes = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL");

                        if (vipTypes != null && vipTypes.Any())
                        {
                            queryok = true;
                            typeids.AddRange(vipTypes.Select(e => e.type_id));
                        }
                    }
                }
                else
                {
                    var branch = Repository.t_bd_branch_info.Where(e => e.branch_no == loginBranchNo);
                    // This pairs the login branch with the non-"ALL" types whose branch_clsno
                    // equals the first two characters of the branch's class number.
                    var vipTypes = from b in branch
                                   from t in Repository.t_rm_vip_type.Where(e => e.branch_clsno != "ALL")
                                   where b.branch_clsno.Substring(0, 2) == t.branch_clsno
                                   select t;

                    if (vipTypes != null && vipTypes.Any())
                    {
                        typeids.AddRange(vipTypes.Select(e => e.type_id));
                        queryok = true;
                    }
                    else
                    {
                        var vipTypes2 = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL").Select(e => e);

                        if (vipTypes2 != null && vipTypes2.Any())
                        {
                            typeids.AddRange(vipTypes2.Select(e => e.type_id));
                            queryok = true;
                        }
                    }
                }

                // If no types were found, the card type is not restricted at all.
                if (queryok && typeids.Any())
                {
                    result = result.Where(e => typeids.Contains(e.card_type));
                }
            }

            if (!string.IsNullOrEmpty(menuType) &&
                menuType == "sheet" && vipManageByArea == "0" &&
                !(loginBranchNo == "0000" && !isAreaLogin))
            {
                //所有机构集合
                var grantbranch = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaLogin, areaNo);
                // Only granted branches with four-character numbers are kept.
                var branchArr = grantbranch.GrantBranchList.Where(p => p.branch_no.Length == 4).Select(p => p.branch_no).ToArray();

                if (isAreaLogin)
                {
                    // For an area login, records are always limited to the granted branches. For a
                    // branch login, this applies only when isVipOnly is "1".
                    result = result.Where(s => branchArr.Contains(s.branch_no));
                }
                else if (isVipOnly == "1")
                {
                    result = result.Where(s => branchArr.Contains(s.branch_no));
                }
            }

            // The query is left-joined with the same table on card_id, but only fields of the
            // outer record are projected. So each record yields one item for each row that shares
            // its card_id.
            var y = result.GroupJoin(Repository.t_rm_vip_info, p => p.card_id, l1 => l1.card_id, (p, left1) => new { p, left1 })
            .SelectMany(
                l => l.left1.DefaultIfEmpty(),
                (l, l1) => new VipInfoDTO
                {
                    id = l.p.card_id,
                    name = l.p.vip_name,
                    card_no = l.p.card_no,
                    tel = l.p.vip_tel,
                })
                .ToList();

            return y;
        }
    }

}
