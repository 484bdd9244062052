/*
 * Returns one page of currently valid member cards as id, name, card number and phone, along with
 * the total match count. It narrows a lazily composed query over t_rm_vip_info step by step: first
 * by search text, card type and status, then by sales person, area or branch scope unless the
 * operator is "1001". Only then does it count, page and load the rows. Afterwards the loaded list
 * goes through the name or phone display setting.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Quartz;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ISHOP4.BLL;
using EVMETOR.ISHOP4.DAL;
using EVMETOR.ISHOP4.MODEL;
using JALVINO.Mall.Service;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Drawing.Imaging;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.UI;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Besides the return value, total receives the number of matches before paging. query,
        /// clsNo and conditions are dereferenced without null checks, so callers must pass non-null
        /// values.
        /// </summary>
        public List<VipInfoDTO> QueryVipInfos(string operId, string menuType, string isVipOnly, string loginBranchNo, bool isAreaLogin, string areaNo, string vipManageByArea, string clsNo, string query, string card_status, string filter_card_status, int? pageIndex, int? pageSize, Dictionary<string, JToken> conditions, out int total)
        {
            // This value is only a placeholder, because total is reassigned from the real count
            // before the method returns.
            total = 1;
            var now = DateTime.Now;
            // A card is kept only while the current time lies within its inclusive start–end
            // validity window.
            var reps = Repository.t_rm_vip_info.Where(e => e.vip_start_date <= now && e.vip_end_date >= now);
            // query and clsNo must not be null, since each is trimmed unconditionally.
            if (!string.IsNullOrEmpty(query.Trim()) && !string.IsNullOrWhiteSpace(query.Trim()))
            {
                // The trimmed text matches as a substring of either the card id or the card
                // number.
                reps = reps.Where(e => e.card_id.Contains(query.Trim()) || e.card_no.Contains(query.Trim()));
            }
            if (!string.IsNullOrEmpty(clsNo.Trim()) && !string.IsNullOrWhiteSpace(clsNo.Trim()))
            {
                // Unlike the search text, the card type has to match exactly.
                reps = reps.Where(e => e.card_type.Equals(clsNo.Trim()));
            }
            if (card_status != null && !string.IsNullOrEmpty(card_status.Trim()))
            {
                // card_status works as a list of allowed codes matched by substring containment.
                // For example, "0,1" keeps a card whose trimmed status is "1".
                reps = reps.Where(e => card_status.Trim().Contains(e.card_status.Trim()));
            }
            if (filter_card_status != null && !string.IsNullOrEmpty(filter_card_status.Trim()))
            {
                // This filter is the inverse of the previous one: any card whose status appears
                // inside filter_card_status is removed.
                reps = reps.Where(e => !filter_card_status.Trim().Contains(e.card_status.Trim()));
            }
            // Operator "1001" bypasses every sales-person, area and branch restriction below.
            if (operId != "1001")
            {
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // When sale_flag is true, conditions must also contain sale_id, and only that
                    // sales person's cards are returned.
                    var sSaleId = conditions["sale_id"].ToObject<string>();
                    reps = reps.Where(e => e.sale_id == sSaleId);
                }
                else
                {
                    //判断是否启用卡类型总部管理
                    if (vipManageByArea == "1")
                    {
                        //判断是否非集团总部登录
                        if (loginBranchNo != "0000" || isAreaLogin)
                        {
                            var typeids = new List<string>();
                            var hasTypes = false;
                            if (isAreaLogin)
                            {
                                // areaNo must be at least two characters long. Only its first two
                                // characters identify the area's card types.
                                areaNo = areaNo.Substring(0, 2);
                                var types = Repository.t_rm_vip_type.Where(e => e.branch_clsno != "ALL" && e.branch_clsno == areaNo);
                                if (types != null && types.Any())
                                {
                                    hasTypes = true;
                                    typeids.AddRange(types.Select(e => e.type_id));
                                }
                                else
                                {
                                    // If no type belongs to the area, the card types shared under
                                    // "ALL" are used as the fallback.
                                    types = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL");
                                    if (types != null && types.Any())
                                    {
                                        hasTypes = true;
                                        typeids.AddRange(types.Select(e => e.type_id));
                                    }
                                }
                            }
                            else
                            {
                                // The login branch's branch_clsno is cut to its first two
                                // characters and paired with area-specific card types that carry
                                // that same code.
                                var results = Repository.t_bd_branch_info.Where(e => e.branch_no == loginBranchNo).SelectMany(b => Repository.t_rm_vip_type.Where(t => t.branch_clsno != "ALL"), (b, t) => new { b, t }).Where(dd => dd.b.branch_clsno.Substring(0, 2) == dd.t.branch_clsno).Select(bt => bt.t);
                                if (results != null && results.Any())
                                {
                                    typeids.AddRange(results.Select(e => e.type_id));
                                    hasTypes = true;
                                }
                                else
                                {
                                    var types = Repository.t_rm_vip_type.Where(e => e.branch_clsno == "ALL").Select(t => t);
                                    if (types != null && types.Any())
                                    {
                                        typeids.AddRange(types.Select(e => e.type_id));
                                        hasTypes = true;
                                    }
                                }
                            }
                            // If no types were found in either step, no card-type restriction is
                            // applied.
                            if (hasTypes && typeids.Any())
                            {
                                reps = reps.Where(e => typeids.Contains(e.card_type));
                            }
                        }
                    }
                    //判断是否查询menuType为sheet且开启门店管理会员标识

                    if (!string.IsNullOrEmpty(menuType) && menuType.Equals("sheet") && vipManageByArea == "0")
                    {
                        //判断是否非集团总部登录
                        if (loginBranchNo != "0000" || isAreaLogin)
                        {
                            var grantBranch = _operGrant.GetGrantBranch(operId, loginBranchNo, isAreaLogin, areaNo);
                            // Only granted branch numbers exactly four characters long are used
                            // for the branch filter.
                            var branchArr = grantBranch.GrantBranchList.Where(p => p.branch_no.Length == 4).Select(p => p.branch_no).ToArray();
                            if (isAreaLogin)
                            {
                                // Area logins are always restricted to granted branches. Branch
                                // logins are restricted only when isVipOnly is "1".
                                reps = reps.Where(s => branchArr.Contains(s.branch_no));
                            }
                            else
                            {
                                if (isVipOnly == "1")
                                {
                                    reps = reps.Where(s => branchArr.Contains(s.branch_no));
                                }
                            }
                        }
                    }
                }
            }
            // Every remaining card is projected into the DTO, with its card_id serving as the id.
            var results2 = from t in reps
                           join l1 in Repository.t_rm_vip_info on t.card_id equals l1.card_id into left1
                           from l1 in left1.DefaultIfEmpty()
                           select new VipInfoDTO
                           {
                               id = t.card_id,
                               name = t.vip_name,
                               card_no = t.card_no,
                               tel = t.vip_tel
                           };
            // The count runs on the filtered query before paging, so it reflects all matches.
            total = results2.Count();
            if (pageIndex != null && pageSize != null)
            {
                // pageIndex is one-based, and both values must be given for paging to happen. For
                // example, pageIndex 3 with pageSize 20 skips 40 rows and takes 20, ordered by id.
                results2 = results2.OrderBy(i => i.id).Skip((int)pageSize * ((int)pageIndex - 1)).Take((int)pageSize);
            }
            var result_list = results2.ToList();
            // The setting defaults to "0" when it is absent. Any value other than "2" sends the
            // loaded list through Get_vip_nameShowType before it is returned.
            var vip_nameShowType = _sysSetSrv.GetSystemValByVarId("nameOrPhone_ShowType", "0");
            if (!"2".Equals(vip_nameShowType))
            {
                //会员名称处理
                Get_vip_nameShowType(result_list);
            }

            return result_list;
        }
    }
}
