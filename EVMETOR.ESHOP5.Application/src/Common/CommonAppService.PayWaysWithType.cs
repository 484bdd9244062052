/*
 * Reads payment methods from the t_bd_payment_info table and maps them to PayWayDTO for lookups.
 * QueryPayWaySimple returns a flag-filtered, ordered list merged with caller-supplied extra
 * entries. QueryPayWayByIdWithType and QueryPayWayWithType build lists of expression conditions
 * for Repository.Query, limiting matches to rate 1 and optionally to '|'-separated flags.
 * QueryPayWayWithTypePay matches one flag exactly and keeps every rate. The methods share no
 * state.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 基础资料服务 包含（商，仓库，收款方式，员工，供应商，类别）
    /// </summary>
    public partial class CommonAppService : BaseAppService
    {
        /// <summary>
        /// Filters by exact pay_flag when one is given, orders by pay_way, removes ids in
        /// ignoreIds, then merges the additional entries in their given order.
        /// </summary>
        public List<PayWayDTO> QueryPayWaySimple(string pay_flag, List<PayWayDTO> additional, List<string> ignoreIds)
        {
            var query = Repository.t_bd_payment_info.AsQueryable();
            if (!string.IsNullOrEmpty(pay_flag))
            {
                query = query.Where(t => t.pay_flag == pay_flag);
            }
            var query2 = query.OrderBy(t => t.pay_way).Select(t => new PayWayDTO
            {
                pay_way = t.pay_way,
                pay_name = t.pay_name,
                pay_memo = t.pay_memo,
                rate = t.rate
            });
            var retValue = query2.ToList();
            // This exclusion runs in memory after ToList, so ignoreIds removes only database rows
            // and never the additional entries merged below.
            if (ignoreIds != null && ignoreIds.Count > 0)
            {
                retValue = retValue.Where(t => !ignoreIds.Contains(t.pay_way)).ToList();
            }

            if (additional != null && additional.Count > 0)
            {
                foreach (var dto in additional)
                {
                    // An entry with an empty pay_way goes to index 0 and one with "other" to index
                    // 1, so their order matters: additional ["", other] over rows [A, B] gives
                    // ["", other, A, B], while [other, ""] gives ["", A, other, B].
                    if (dto.pay_way == "")
                    {
                        retValue.Insert(0, dto);
                    }
                    else if (dto.pay_way == "other")
                    {
                        retValue.Insert(1, dto);
                    }
                    else
                    {
                        // Any other entry is appended after the database rows.
                        retValue.Add(dto);
                    }
                }
            }
            return retValue;
        }

        /// <summary>
        /// Returns the number of matches: 0 for a blank query or no match, with msg set only for no
        /// match, and -1 with msg set when the lookup throws. pDto is filled only when exactly one
        /// row matches. query must be non-null because it is trimmed outside the try block.
        /// </summary>
        public int QueryPayWayByIdWithType(string query, string payFlag, out PayWayDTO pDto, ref string msg)
        {
            pDto = null;
            if (string.IsNullOrEmpty(query.Trim()))
            {
                return 0;
            }
            // These pay_way codes are excluded whenever payFlag contains "0".
            string not_contain = "ORD,DJF,MOY,RTN";
            try
            {
                string[] notContain = not_contain.Split(',');
                var lstCondition = new List<System.Linq.Expressions.Expression<Func<t_bd_payment_info, bool>>>();
                if (!string.IsNullOrEmpty(payFlag))
                {
                    // This is a substring test, so any flag string with a 0 character, such as
                    // "0|1" or "10", triggers the exclusion.
                    if (payFlag.Contains("0"))
                    {
                        lstCondition.Add(t => !notContain.Contains(t.pay_way));
                    }
                    // Pipe-separated flags match any listed value; e.g. "1|2" keeps rows whose
                    // pay_flag is "1" or "2".
                    string[] arr = payFlag.Split('|');
                    lstCondition.Add(t => arr.Contains(t.pay_flag));
                }
                if (!string.IsNullOrEmpty(query.Trim()))
                {
                    // pay_way is matched as a substring, so "1" can match both "01" and "10",
                    // giving a count above 1 and leaving pDto null.
                    lstCondition.Add(t => t.pay_way.Contains(query.Trim()));
                }
                // Limits matches to rows whose rate is 1.
                lstCondition.Add(t => t.rate == 1);
                var collectItems = Repository.Query<t_bd_payment_info, string>(lstCondition, e => e.pay_way, true).ToList();
                int count = collectItems.Count();
                if (count == 1)
                {
                    t_bd_payment_info co = collectItems.FirstOrDefault();
                    pDto = new PayWayDTO
                    {
                        pay_way = co.pay_way,
                        pay_name = co.pay_name,
                        rate = co.rate,
                        jf_flag = co.jf_flag,
                        pay_memo = co.pay_memo,
                    };
                }
                else if (count == 0)
                {
                    msg = "没有找到相关付款方式！";
                }
                return count;
            }
            catch (Exception)
            {
                msg = "搜索付款方式失败！请联系后台人员！";
                return -1;
            }
        }

        /// <summary>
        /// Uses the same flag and rate conditions as the single lookup, but the text matches either
        /// pay_way or pay_name and results are paged, with total taken from the repository query.
        /// Both strings must be non-null because they are trimmed before the emptiness checks.
        /// </summary>
        public List<PayWayDTO> QueryPayWayWithType(string query, string payFlag, int? pageIndex, int? pageSize, out int total)
        {
            string not_contain = "ORD,DJF,MOY,RTN";
            try
            {
                string[] notContain = not_contain.Split(',');
                var lstCondition = new List<System.Linq.Expressions.Expression<Func<t_bd_payment_info, bool>>>();
                if (!string.IsNullOrEmpty(payFlag.Trim()))
                {
                    if (payFlag.Contains("0"))
                    {
                        lstCondition.Add(t => !notContain.Contains(t.pay_way));
                    }
                    string[] arr = payFlag.Split('|');
                    lstCondition.Add(t => arr.Contains(t.pay_flag));
                }
                if (!string.IsNullOrEmpty(query.Trim()))
                {
                    lstCondition.Add(t => t.pay_way.Contains(query.Trim()) || t.pay_name.Contains(query.Trim()));
                }
                lstCondition.Add(t => t.rate == 1);
                var collectItems = Repository.Query(lstCondition, e => e.pay_way, true, pageIndex, pageSize, out total).OrderBy(t => t.pay_way);

                var result = collectItems.Select(t => new PayWayDTO
                {
                    pay_way = t.pay_way,//收银方式ID
                    pay_name = t.pay_name,//收银方式名称
                    pay_memo = t.pay_memo,//交易说明
                    jf_flag = t.jf_flag,
                    rate = t.rate,//汇率
                });
                // A null pageSize becomes Take(0), so the returned list is empty in that case even
                // though total is still assigned.
                int size = !pageSize.HasValue ? 0 : pageSize.Value;
                result = result.Take(size);
                return result.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Here payFlag is compared as one exact value, with no '|' splitting or code exclusion. No
        /// rate condition applies and no paging limits the result.
        /// </summary>
        public List<PayWayDTO> QueryPayWayWithTypePay(string query, string payFlag)
        {
            try
            {
                var lstCondition = new List<System.Linq.Expressions.Expression<Func<t_bd_payment_info, bool>>>();
                if (!string.IsNullOrEmpty(payFlag.Trim()))
                {
                    lstCondition.Add(t => t.pay_flag == payFlag);
                }
                if (!string.IsNullOrEmpty(query.Trim()))
                {
                    lstCondition.Add(t => t.pay_way.Contains(query.Trim()) || t.pay_name.Contains(query.Trim()));
                }
                var collectItems = Repository.Query<t_bd_payment_info, string>(lstCondition, e => e.pay_way, true).OrderBy(t => t.pay_way);
                var result = collectItems.Select(t => new PayWayDTO
                {
                    pay_way = t.pay_way,//收银方式ID
                    pay_name = t.pay_name,//收银方式名称
                    pay_memo = t.pay_memo,//交易说明
                    jf_flag = t.jf_flag,
                    rate = t.rate,//汇率
                });
                return result.ToList();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
    }
}
