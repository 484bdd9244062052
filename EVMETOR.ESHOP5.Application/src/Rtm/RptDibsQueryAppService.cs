/*
 * Builds per-card totals from t_rm_payflow rows with pay way LEV or LEP, joined to t_rm_vip_info
 * for each card's change_amt and type, plus the parameters for the optional date, card and type
 * filters. GetSqlString assembles one WHERE clause from a fixed pay-way filter, the user filters
 * and the branch-permission filters. GetParams supplies each @-named value under the same key
 * tests. Results bind to RptDibsQueryDTO, one row per card_id, card_no, change_amt and card_type.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Common;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Application.Rtm;


namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 顾客累积报表
    /// </summary>
    public class RptDibsQueryAppService : BaseReportAppService<RptDibsQueryDTO>
    {
        /// <summary>
        /// Only the pay-way filter is unconditional; every other filter is added when its key is
        /// present with non-blank text.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // For each card, pay_amount sums LEV amounts and already_amount sums LEP amounts, so a
            // card with only one of the two gets 0 for the other. change_amt and card_type come
            // from the joined vip row and are grouping keys, so they must stay in the GROUP BY.
            // Example: LEV rows of 200 and 100 plus one LEP row of 80 give pay_amount 300 and
            // already_amount 80.
            string sqlTemplate1 = @"SELECT t_rm_payflow.card_id,
                                t_rm_payflow.card_no,
                                SUM((case  pay_way when 'LEV' then pay_amount else 0 end)) as pay_amount,
                                SUM((case  pay_way when 'LEP' then pay_amount else 0 end)) as already_amount
                                ,t_rm_vip_info.change_amt,t_rm_vip_info.card_type,
                                dbo.fn_get_card_type_name(t_rm_vip_info.card_type) as card_type_name
                         FROM  t_rm_payflow 
                         left join t_rm_vip_info on t_rm_payflow.card_id=t_rm_vip_info.card_id
                         left join t_bd_branch_info on t_bd_branch_info.branch_no = t_rm_vip_info.branch_no
                         {0}
                          group by t_rm_payflow.card_id, t_rm_payflow.card_no,t_rm_vip_info.change_amt,t_rm_vip_info.card_type
                          ";
            StringBuilder condition1 = new StringBuilder();
            condition1.Append(" AND ( t_rm_payflow.pay_way in ( 'LEP','LEV')) ");
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition1.Append(" AND t_rm_payflow.oper_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition1.Append(" AND t_rm_payflow.oper_date <= @endDate ");
            }
            // card_id, card_no and card_type are prefix LIKE matches because GetParams appends %.
            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                condition1.Append(" AND t_rm_payflow.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition1.Append(" AND t_rm_payflow.card_no LIKE @card_no");
            }

            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                // This tests the joined vip row, so payflow rows with no matching vip record drop
                // out once the filter is set.
                condition1.Append(" AND t_rm_vip_info.card_type LIKE @card_type");
            }
            //权限管理
            var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips these filters. A non-0000 branch is limited to the single
            // granted branch prefix, and an empty grant yields 1=2 and no rows. For branch 0000
            // only an area login is restricted, to the granted IN list; a plain 0000 login gets no
            // branch filter here.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        condition1.Append(" AND left(t_rm_payflow.branch_no,4)=" + grantBranch);
                    }
                    else
                    {
                        condition1.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            condition1.Append(" AND left(t_rm_payflow.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            condition1.Append(" AND 1=2");
                        }
                    }
                }
            }
            // The fixed pay-way filter keeps condition1 non-empty, so WHERE 1=1 is always emitted
            // into the {0} slot.
            string condition1_temp = condition1.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition1.ToString()) : "";
            string sql1 = String.Format(sqlTemplate1, condition1_temp);
            return sql1;

        }

        /// <summary>
        /// Totals the three amount aliases of the query; renaming an alias there requires the same
        /// change here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(pay_amount) as pay_amount,SUM(already_amount) AS already_amount,sum(change_amt) as change_amt";
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> list = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beg = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue) beg = beginDate.Value;
                list.Add(new SqlParameter("@beginDate", beg));
            }
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime end = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // The end date is compared with the start of today, so any end date from today
                    // onward uses time when time is supplied, whatever its time of day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {//如果结束时间[不管传递的是时间还是日期]大于等于当前时间，就使用结时间
                        end = time.Value;
                    }
                    else
                    {//否则
                        // Otherwise 23 h 59 min 59 s are added to the value as passed, so a bare
                        // date becomes the last whole second of that day.
                        var end_t = endDate.Value.AddHours(23);
                        end = end_t.AddMinutes(59).AddSeconds(59);
                    }
                }
                list.Add(new SqlParameter("@endDate", end));
            }

            if (conditions.ContainsKey("card_id") && !String.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !String.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !String.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                list.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            return list;

        }

    }

    /// <summary>
    /// Property names match the query's aliases, and change_amt carries the vip record's value once
    /// per card row.
    /// </summary>
    public class RptDibsQueryDTO : BaseReportDTO
    {
        public string card_id { get; set; }

        public string card_no { get; set; }

        public string card_type { get; set; }

        public decimal? pay_amount { get; set; }

        public decimal? already_amount { get; set; }

        public decimal? change_amt { get; set; }
    }
}
