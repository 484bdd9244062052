/*
 * Builds the SQL, parameters, totals expression and default sort for a report that sums member
 * balances per branch name. GetSqlString fills the {0} slot ahead of GROUP BY with filters on
 * start date, branch, card number, card type and status, plus permission clauses. GetParams
 * supplies each @name under the same key tests. The branch, card type and status filters are exact
 * matches, and there is no second restriction on sale branches.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Text;
using System;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员余额按专柜统计表查询
    /// </summary>
    public class RptVipResidualAmountQueryBranchSumAppService : BaseReportAppService<RptVipResidualAmountQueryBranchSumDTO>
    {
        private IVipSettingService _sysVipSet;

        public RptVipResidualAmountQueryBranchSumAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        #region BaseReportAppService接口实现

        /// <summary>
        /// 获取Sql语句
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // t_bd_branch_info is joined twice on the same key: b gives branch_name for grouping
            // and c gives isviponly for the permission clauses. Because both are LEFT JOINs,
            // members without a branch row are summed under a null branch_name, unless a
            // c.isviponly clause removes them. Each residual_amt passes through
            // dbo.fn_get_residual_amt before SUM.
            var sqlBase = @"
                                SELECT b.branch_name,SUM(dbo.fn_get_residual_amt(residual_amt)) AS residual_amt  FROM t_rm_vip_info  a
                                LEFT JOIN dbo.t_bd_branch_info b ON a.branch_no=b.branch_no 
                                LEFT JOIN t_bd_branch_info c ON a.branch_no = c.branch_no
                                {0} GROUP BY b.branch_name";


            #region 条件设置
            StringBuilder bulider = new StringBuilder();
            //开卡日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The date range applies to a.vip_start_date, and GetParams may replace an end
                // date of today or later with the time argument.
                bulider.Append(" AND a.vip_start_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.vip_start_date <= @endDate ");
            }
            //专柜
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // Exact match on the member's branch; card_no below is the only LIKE filter, and
                // only it gets a "%" suffix in GetParams.
                bulider.Append(" AND a.branch_no = @vipbranch_no ");
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.card_no like @card_no ");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.card_type = @card_type ");
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                bulider.Append(" AND a.card_status = @card_status ");
            }
            // GetGrantBranch is called for every operator, including "1001", whose result is then
            // unused.
            var strWhere = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // Operator "1001" gets no permission clause, so it sums balances across all branches
            // the filters allow.
            if (currentOperId != "1001")
            {
                //权限控制
                //会员权限按地区
                var strCardType = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                // Branch "0000" with area login tries the card-type list, then the granted list on
                // the full a.branch_no, and otherwise adds "1=2", which returns no rows. Branch
                // "0000" without area login adds nothing.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    //未开启区域设置或设置的区域查询的是所有专柜时
                    if (!string.IsNullOrEmpty(strCardType))
                    {
                        bulider.Append(" and a.card_type in (" + strCardType + ") ");
                    }
                    else if (!string.IsNullOrEmpty(strWhere))
                    {
                        bulider.Append(" AND a.branch_no IN(" + strWhere + ")");
                    }
                    else
                    {
                        bulider.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(strCardType))
                    {
                        bulider.Append(" and a.card_type in (" + strCardType + ") ");
                    }
                    else if (currentBranchTradeType == "1")
                    {
                        // This path requires an "IsVipOnly" key, because its absence throws
                        // KeyNotFoundException. Value "0" also keeps members of branches with
                        // isviponly '0'.
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            bulider.Append(" AND ( c.isviponly='0' or a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") ) )");
                        }
                        else
                        {
                            bulider.Append(" AND a.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + strWhere + " or (trade_type = '1' and branch_no =" + strWhere + ") )");
                        }
                    }
                    else
                    {
                        //销售统计不包含会员专柜
                        if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                        {
                            bulider.Append(" AND c.isviponly='0'");
                        }
                        else
                        {
                            //仅有会员支付方式的专柜
                            bulider.Append(" AND c.isviponly='1'");
                            // An empty grant list adds "1=2" here instead of producing an empty IN
                            // list.
                            bulider.Append(!string.IsNullOrEmpty(strWhere) ? " AND a.branch_no IN(" + strWhere + ")" : " AND 1=2");
                        }
                    }
                }
            }   
            #endregion
            // The builder is empty when the operator is "1001" and no filter key is set; the query
            // then has no WHERE clause and sums every member.
            var strWhereFinal = bulider.Length > 0 ? string.Format(" WHERE 1=1 {0}", bulider) : "";

            var result = string.Format(sqlBase, strWhereFinal);

            return result;
        }

        /// <summary>
        /// 获取合计Sql语句
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals the per-branch residual_amt column, so the name must match the alias in
            // sqlBase.
            return " SUM(residual_amt) AS residual_amt ";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            //开卡日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var beginTime = conditions["beginDate"].ToObject<DateTime?>();
                var begin_time = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime != null)
                {
                    begin_time = beginTime.Value;
                }
                parms.Add(new SqlParameter("@beginDate", begin_time));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endTime = conditions["endDate"].ToObject<DateTime?>();
                var end_time = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime != null)
                {
                    // An end date of today or later is replaced by time when time is given.
                    // Otherwise 23:59:59 is added, so the whole end day counts.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        end_time = time.Value;
                    }
                    else
                    {
                        var tmeEnd = endTime.Value;
                        tmeEnd = tmeEnd.AddHours(23);
                        end_time = tmeEnd.AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", end_time));
            }
            if (conditions.ContainsKey("vipbranch_no") && !string.IsNullOrEmpty(conditions["vipbranch_no"].ToObject<string>().Trim()))
            {
                // Branch, card type and status values are passed trimmed with no wildcard to match
                // the = comparisons, while card_no alone gets "%" for its LIKE.
                parms.Add(new SqlParameter("@vipbranch_no", conditions["vipbranch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("card_status") && !string.IsNullOrEmpty(conditions["card_status"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@card_status", conditions["card_status"].ToObject<string>().Trim()));
            }

            return parms;
        }

        /// <summary>
        /// 获取默认排序字段
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Branches with the largest total balance come first.
            return "residual_amt desc";
        }

        #endregion BaseReportAppService接口实现
    }
}
