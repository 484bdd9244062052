/*
 * Builds a SQL Server report that totals special stored-value recharge records per branch and per
 * calendar day, summing consum_amt and real_amt. GetSqlString joins the records to their branch
 * and member, applies fixed record filters, optional filters from the request, and permission
 * filters. GetParams supplies the values for the request's placeholders, so both methods must test
 * each key the same way. Otherwise a placeholder is left without a value, or a value is passed
 * with no placeholder. GetSumSqlString and GetDefaultSort name output columns of the grouped
 * query, so they must stay in step with its select list.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 特殊储值消费统计-储值收款汇总表
    /// </summary>
    public class RptSpecSaveComsumRechargeSummaryAppService : BaseReportAppService<RptSpecSaveComsumRechargeSummaryDTO>
    {
        /// <summary>
        /// Created in the constructor and read only in GetSqlString, to fetch the card-type list
        /// used when members are managed by area.
        /// </summary>
        private IVipSettingService _sysVipSet;
        public RptSpecSaveComsumRechargeSummaryAppService()
        {
            _sysVipSet = new VipSettingService();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot receives the whole WHERE clause, which also holds the join conditions
            // of the comma-separated tables. Style 120 cut to char(10) keeps only the
            // year-month-day part, so all rows of one day fall into one group and ope_date comes
            // back as text.
            var sqlString = @"SELECT 
                                a.branch_no,
                                bd.branch_name,
                                convert(char(10),a.ope_date,120) as ope_date,
                                isnull(sum(a.consum_amt),0)  as consum_amt,
                                isnull(sum(a.real_amt),0) as real_amt      
                            FROM  t_rm_vip_savelist a with(nolock),t_bd_branch_info bd with(nolock),t_rm_vip_info c with(nolock)
                            {0}
                            group by a.branch_no,bd.branch_name,convert(char(10),a.ope_date,120)";

            var condition = new StringBuilder();
            // Fixed filters added before any optional one. isnull turns a missing specsav_flag
            // into '0', so only rows explicitly flagged '1' are counted.
            condition.Append(" AND a.card_id = c.card_id AND a.branch_no = bd.branch_no AND a.oper_type = '4' AND db_flag='1' and isnull(a.specsav_flag,'0')='1'");  //储值
            // Each optional filter is added only when the key exists and its trimmed text is
            // non-empty; GetParams uses the same test, so a placeholder appears exactly when its
            // parameter is supplied.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.ope_date <= @endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // GetParams appends '%' to the value, so each LIKE filter is a prefix match rather
                // than a contains match.
                condition.Append(" AND c.card_id LIKE @card_id");
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_no LIKE @card_no");
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                condition.Append(" AND c.card_type LIKE @card_type");
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no filters the member's own branch (c), while oper_branch_no below
                // filters the branch where the record was made (a).
                condition.Append(" AND c.branch_no LIKE @branch_no");
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.branch_no LIKE @oper_branch_no");
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                condition.Append(" AND a.oper_id LIKE @oper_id");
            }
            //业务员名称
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // The sale_man input is matched against a.item_no through the @sale_id
                // placeholder; GetParams fills @sale_id from sale_man.
                condition.Append(" AND a.item_no LIKE @sale_id");
            }
            // Operator "1001" gets no permission filter at all; every other operator is limited as
            // below.
            if (currentOperId != "1001")
            {
                // The returned list is pasted unquoted into IN lists and equality tests, so it
                // must already be valid SQL text.
                var grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
                //是否业务员权限操作
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag true, only members whose sale_id equals the given sale_id are
                    // kept, and area and branch limits are skipped. Single quotes are doubled so
                    // the value stays inside its literal; a missing sale_id becomes '' and matches
                    // only members with an empty sale_id.
                    condition.AppendFormat(" and( c.sale_id = '{0}' ) ", Convert.ToString(conditions.ContainsKey("sale_id") ? conditions["sale_id"] : "").Replace("'", "''"));
                }
                else
                {

                    //获取会员按区域管理设置的设置值
                    var VipIsManageByAreaActive = _sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);

                    // Head-office area login: a non-empty card-type list replaces branch limits.
                    // Otherwise members must belong to a branch whose first four characters are in
                    // the granted list. An empty grant adds 1=2, which returns no rows.
                    if (currentBranchNo == "0000" && isAreaLogin != false)  //总店登录管理员
                    {   //会员按区域管理按区域控制并且会员查询类型是按区域查询
                        //获取该区域管理员可以管理的卡类型
                        if (!string.IsNullOrEmpty(VipIsManageByAreaActive))
                        {
                            condition.Append(" and c.card_type in (" + VipIsManageByAreaActive + ") ");
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(grantBranch))
                            {
                                condition.Append(" AND left(c.branch_no,4) IN(" + grantBranch + ")");
                            }
                            else
                            {
                                condition.Append(" AND 1=2");
                            }
                        }
                    }
                    else if (currentBranchNo != "0000") //分店登录
                    {
                        // Branch login uses the same card-type rule first; without it, the branch
                        // trade type and IsVipOnly pick the member-branch limit.
                        if (!string.IsNullOrEmpty(VipIsManageByAreaActive))
                        {
                            condition.Append(" and c.card_type in (" + VipIsManageByAreaActive + ") ");
                        }
                        else
                        {
                            if (currentBranchTradeType == "1")
                            {
                                // Reads IsVipOnly without checking the key, so the request must
                                // carry it on this path. "0" also admits rows whose branch has
                                // isviponly '0'.
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condition.Append(" AND ( bd.isviponly='0' or left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                                }
                                else
                                {
                                    condition.Append(" AND left(c.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                                }
                            }
                            else
                            {
                                if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                                {
                                    condition.Append(" AND bd.isviponly='0'");
                                }
                                else
                                {
                                    // Non-"1" trade type with IsVipOnly other than "0": the
                                    // member's full branch number must be in the granted list, not
                                    // only its first four characters.
                                    condition.Append(" AND bd.isviponly='1'");
                                    condition.Append(" AND c.branch_no IN(" + grantBranch + ")");
                                }
                            }
                        }
                    }
                }

                //是否允许跨店交易
                if (currentBranchNo != "0000" || (currentBranchNo == "0000" && isAreaLogin != false))
                {
                    // Reached by branch logins and head-office area logins. When the setting is
                    // "0" (its default) or IsVipOnly is "1", the record's own branch is also
                    // limited to the granted branches; an empty grant returns nothing.
                    if (base.SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        //根据授权门店进行门店筛选
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (currentBranchTradeType == "1")
                            {
                                condition.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                condition.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            condition.Append(" AND 1=2");
                        }
                    }
                }
            }

            var whereStr = condition.Length > 0 ? string.Format(" WHERE 1=1 {0}", condition.ToString()) : "";

            var sqlString2 = string.Format(sqlString, whereStr);

            return sqlString2;
        }

        protected override string GetSumSqlString()
        {
            // Totals use the output aliases consum_amt and real_amt of the grouped query.
            return "SUM(consum_amt) AS consum_amt,SUM(real_amt) AS real_amt";

        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var sqlParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A date that parses to null falls back to 1900-01-01, which keeps the lower bound
                // open while still supplying @beginDate.
                DateTime? beginTime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginTime.HasValue)
                {
                    beginDate = beginTime.Value;
                }
                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endTime = conditions["endDate"].ToObject<DateTime?>();
                // If the end value parses to null, 9999-01-01 stands in so @endDate still has a
                // value for the placeholder.
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endTime.HasValue)
                {
                    // An end day of today or later, with a time given, ends at that time. An
                    // earlier day at midnight becomes 23:59:59 of that day, so the whole day is
                    // included.
                    if (DateTime.Compare(endTime.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endTime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // Example: card_id " 88 " is trimmed and sent as "88%", matching every card id
                // that starts with 88.
                sqlParam.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_branch_no") && !string.IsNullOrEmpty(conditions["oper_branch_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_branch_no", conditions["oper_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }
            //业务员名称
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@sale_id", conditions["sale_man"].ToObject<string>().Trim() + "%"));
            }
            return sqlParam;
        }

        /// <summary>
        /// 默认排序列
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Sorts by the grouped output columns, so each branch's days come out in order.
            return "branch_no asc, ope_date asc";
        }
    }
}
