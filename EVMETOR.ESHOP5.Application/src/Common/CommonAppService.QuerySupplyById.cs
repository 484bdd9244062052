/*
 * Looks up a supplier by code and fills a SupplyDTO for purchasing, rejecting frozen and
 * joint-venture suppliers through the injected supplier service. In supermarket mode with project
 * roles, an operator who has a role row only sees suppliers whose item class list overlaps the
 * class codes granted to that operator. The return value is 0 on failure (msg is set unless the
 * code was blank), 1 when exactly one supplier was resolved into supDTO, and otherwise the number
 * of remaining candidates.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using EVMETOR.ESHOP5.Domain.Pur.Implement;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// 根据供应商编码、名称查询供应商或客户
        /// </summary>
        /// <param name="id">供应商编码</param>
        /// <param name="currentBranchNo">当前登录机构</param>
        /// <param name="isProjectRole">是否启用项目制角色</param>
        /// <param name="isSupermarketMode">是否超市模式</param>
        /// <param name="operId">当前登录操作员</param>
        /// <param name="supDTO">供应商数据传输对象</param>
        /// <param name="msg">错误消息</param>
        /// <param name="conditions">查询条件</param>
        public int QuerySupplyById(string id, string currentBranchNo, string isProjectRole, string isSupermarketMode, string operId, out SupplyDTO supDTO, ref string msg,Dictionary<string,string> conditions)
        {
            // Cleared first so every early return leaves the out parameter null.
            supDTO = null;
            // A blank or whitespace-only code returns 0 without setting msg.
            if (string.IsNullOrEmpty(id.Trim())) return 0;
            // Supplier rows only (flag "S") whose code equals the untrimmed id, excluding sale_way
            // "C"; the query is deferred until Any or ToArray runs.
            var list = Repository.t_bd_supcust_info.Where(e =>e.supcust_flag=="S" && e.supcust_no == id && !e.sale_way.Equals("C"));
            if (isSupermarketMode == "1" && isProjectRole == "1")
            {
                var o = Repository.t_sys_oper_roles.FirstOrDefault(e => e.oper_id == operId);
                // Operators without a role row skip the grant restriction entirely.
                if (o != null)
                {
                    var supList = Repository.t_sys_oper_data_grant.Where(e => e.oper_id == operId && e.data_type == "0" && e.data_grant == "1").Select(t=>t.data_no.Trim()).ToList();
                    var supplies = Repository.t_bd_supcust_info.ToList();
                    List<string> suoIDList = new List<string>();
                    foreach (var sup in supplies)
                    {
                        if (!string.IsNullOrEmpty(sup.item_cls_no))
                        {
                            // item_cls_no holds '|'-separated class codes; e.g. "01|05" with a
                            // granted "05" admits that supplier, and each code is added at most
                            // once.
                            var list2 = sup.item_cls_no.Split('|').ToList();
                            foreach (var s in list2)
                            {
                                if (supList.Contains(s) && !suoIDList.Contains(sup.supcust_no))
                                    suoIDList.Add(sup.supcust_no);
                            }
                        }
                    }
                    // Narrows the deferred query to permitted codes, so an ungranted supplier
                    // reports "does not exist" below.
                    list = list.Where(e =>suoIDList.Contains(e.supcust_no));
                }
            }
            if (!list.Any())
            {
                msg = string.Format("供应商【{0}】不存在！", id);
                return 0;
            }
            List<t_bd_supcust_info> sups = new List<t_bd_supcust_info>();
            sups.AddRange(list.ToArray());
            // With a single match the caller gets the specific reason; frozen is checked before
            // joint venture.
            if (sups.Count() == 1)
            {
                var p = sups.First();
                if (_supSrv.CheckIsFrozenBussiness(p))
                {
                    msg = string.Format("供应商【{0}】已被冻结业务，禁止发生任何业务！", p.supcust_no);
                    return 0;
                }
                if (_supSrv.CheckIsJointVenture(p))
                {
                    msg = string.Format("供应商【{0}】属于联营类型，禁止发生采购业务！", p.supcust_no);
                    return 0;
                }
            }
            // Multiple matches are filtered silently; only an empty result reports the generic
            // message.
            var rs = sups.Where(e => !_supSrv.CheckIsJointVenture(e) && !_supSrv.CheckIsFrozenBussiness(e)).ToList();
            if (rs.Count == 0)
            {
                msg = "没有符合条件的供应商！";
                return 0;
            }
            // The name is masked as "****" unless the IsSupVisible condition parses as true.
            var isVisible=conditions.ContainsKey("IsSupVisible") ? bool.Parse(conditions["IsSupVisible"].TryStr("false")) : false;
            supDTO = new SupplyDTO();
            if (rs.Count == 1)
            {
                var p = rs.First();
                supDTO.id = p.supcust_no;
                supDTO.name = isVisible ? p.sup_name : "****";
                supDTO.pay_flag = p.pay_flag;
                supDTO.check_out_flag = p.check_out_flag;
                supDTO.check_out_date = p.check_out_date;
                supDTO.check_out_day = p.check_out_day;
                // Fills the DTO's remaining related fields from the chosen row.
                DealRelativeSupplyInfo(p, supDTO);
                return 1;
            }
            // Among several candidates, one whose code equals id exactly is preferred.
            var p1 = rs.FirstOrDefault(p => p.supcust_no == id);
            if (p1 != null)
            {
                supDTO.id = p1.supcust_no;
                supDTO.name = isVisible ? p1.sup_name : "****";
                supDTO.pay_flag = p1.pay_flag;
                supDTO.check_out_flag = p1.check_out_flag;
                supDTO.check_out_date = p1.check_out_date;
                supDTO.check_out_day = p1.check_out_day;
                DealRelativeSupplyInfo(p1, supDTO);
                return 1;
            }

            // supDTO stays allocated but unfilled when no exact match exists.
            return rs.Count;
        }
    }
}
