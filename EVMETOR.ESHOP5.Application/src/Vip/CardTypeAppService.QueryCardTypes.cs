/*
 * Lists member card types for one page, optionally narrowed to the types the logged-in area or
 * branch may see. A system setting decides whether area scoping applies. When it does, the method
 * collects allowed type_ids, preferring types tied to the caller's area and falling back to types
 * marked "ALL". Text filters on code and name are added next. All conditions then go to the
 * repository's paged Query, whose rows become trimmed id/name DTOs and whose record count comes
 * back through total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员类型应用服务
    /// </summary>
    public partial class CardTypeAppService : BaseAppService
    {
        /// <summary>
        /// 查询
        /// </summary>
        /// <param name="cardType">卡种名称</param>
        /// <param name="queryString">编号或名称</param>
        /// <param name="isAreaLogin">是否是地区管理员登录</param>
        /// <param name="currentAreaNo">当前管理员地区编号</param>
        /// <param name="loginBranchNo">登录门店编号</param>
        /// <param name="pageIndex">页码</param>
        /// <param name="pageSize">每页记录数</param>
        /// <param name="total">总记录数</param>
        /// <returns>会员类型列表</returns>
        public List<CardTypeDTO> QueryCardTypes(string cardType, string queryString,bool isAreaLogin,string currentAreaNo,string loginBranchNo, int? pageIndex, int? pageSize, out int total)
        {
            // Conditions are collected here and handed to Query together at the end.
            List<Expression<Func<t_rm_vip_type, bool>>> searchConditions = new List<Expression<Func<t_rm_vip_type, bool>>>();
            //会员类型管理是否按地区管理
            var vipManageByArea = string.Empty;
            // Any returned value other than "1" is normalized to "0", so scoping turns on only for
            // exactly "1".
            vipManageByArea = this._sysSetting.GetSystemValByVarId("vip_manage_by_area", "0") == "1"?"1":"0";
            if (vipManageByArea == "1")
            {
                //非总店登录或者地区管理员登录
                if (loginBranchNo != "0000" || isAreaLogin)
                {
                    var typeids = new List<string>();
                    var isBranType = false;
                    if (isAreaLogin)
                    {
                        //地区管理员登录
                        var areaNo = currentAreaNo.Substring(0,2);
                        var typeList = base.Repository.t_rm_vip_type.Where(e=>e.branch_clsno != "ALL" && e.branch_clsno == areaNo);
                        //如果有此地区的会员类型，则取得会员类型编号数组
                        if (typeList != null&&typeList.Any())
                        {
                            isBranType = true;
                            typeids.AddRange(typeList.Select(e=>e.type_id));
                        }else
                        {
                            // With no area-specific types, the caller gets the types marked "ALL"
                            // instead.
                            var allTypeList = base.Repository.t_rm_vip_type.Where(e=>e.branch_clsno=="ALL");
                            //如果有总公司的会员类型，则取所有总公司的会员类型
                            if (allTypeList != null&&allTypeList.Any())
                            {
                                isBranType = true;
                                typeids.AddRange(allTypeList.Select(e=>e.type_id));
                            }
                        }
                    }else
                    {
                        //非总店登录
                        var branList = base.Repository.t_bd_branch_info.Where(e=>e.branch_no==loginBranchNo)
                                                                        .SelectMany(b=>this.Repository.t_rm_vip_type.Where(t=>t.branch_clsno != "ALL"),(b,t)=>new {b,t})
                                                                        .Where(h=>h.b.branch_clsno.Substring(0, 2) == h.t.branch_clsno)
                                                                        .Select(h=>h.t);
                        //如果有此门店所在区域的会员类型，则取得会员类型编号数组
                        if (branList != null && branList.Any())
                        {
                            // The join above pairs the login branch with every non-"ALL" type and
                            // keeps those whose branch_clsno equals the first two characters of
                            // the branch's branch_clsno, e.g. branch class "0102" matches type
                            // class "01".
                            typeids.AddRange(branList.Select(e => e.type_id));
                            isBranType = true;
                        }
                        else
                        {
                            var allTypeList = base.Repository.t_rm_vip_type.Where(e=>e.branch_clsno == "ALL");
                            //如果有总公司的会员类型，则取所有总公司的会员类型
                            if (allTypeList != null && allTypeList.Any())
                            {
                                typeids.AddRange(allTypeList.Select(t=>t.type_id));
                                isBranType = true;
                            }
                        }
                    }
                    // If neither the area-specific lookup nor the "ALL" lookup found rows, no type
                    // restriction is added and the text filters below apply to every type.
                    if (isBranType&&typeids.Any())
                    {
                        // The lambda captures the typeids list, so the filter uses the list's
                        // contents at the time Query runs.
                        searchConditions.Add(e=>typeids.Contains(e.type_id));
                    }
                }
            }
            // cardType and queryString must not be null, because Trim is called on them;
            // whitespace-only values count as empty and add no filter.
            if (!string.IsNullOrEmpty(cardType.Trim()))
            {
                // The card type text is matched as a substring of type_id only, not of the name.
                searchConditions.Add(p => p.type_id.Contains(cardType.Trim()));
            }
            if (!string.IsNullOrEmpty(queryString.Trim()))
            {
                // queryString matches when it occurs in either the type code or the type name.
                searchConditions.Add(p => p.type_id.Contains(queryString.Trim()) || p.type_name.Contains(queryString.Trim()));
            }
            // Sorting is by type_id, and the paging values and out total are passed straight to
            // Query. Stored id and name are trimmed of surrounding whitespace, and pid is always
            // empty.
            var res =
              base.Repository.Query<t_rm_vip_type, string>(searchConditions, e => e.type_id, true, pageIndex, pageSize, out total)
              .Select(t => new CardTypeDTO()
              {
                  id = t.type_id.Trim(),
                  name = t.type_name.Trim(),
                  pid = string.Empty
              });

            // ToList runs the query and materializes the page.
            return res.ToList();
        }
    }
}
