/*
 * Builds the SQL and parameters for a listing of VIP return visits, one visit per row. Each row
 * shows card, member name, branch, subject, date, status text and a text rating for each of seven
 * questions. GetSqlString joins five table instances through predicates placed in the WHERE
 * clause, adds the request filters and the same operator, branch and area restrictions as the
 * chart service, and GetParams binds the @names those filters use. GetSumSqlString returns null,
 * and rows are ordered by visit_id. QuerySubjectDetails reads a subject's detail labels through
 * Repository.Database.SqlQuery.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 满意度回访查询
    /// </summary>
    public class VisitSelectAppService : BaseReportAppService<VisitSelectDTO>
    {
        /// <summary>
        /// Supplies the card-type list that, when non-empty, overrides the branch rules in
        /// GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;

        /// <summary>
        /// 满意度回访查询
        /// </summary>
        public VisitSelectAppService()
        {
            // Each instance creates its own VipSettingService.
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 满意度回访
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="currentOperId"></param>
        /// <param name="currentBranchNo"></param>
        /// <param name="currentBranchTradeType"></param>
        /// <param name="isAreaLogin"></param>
        /// <param name="currentAreaNo"></param>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Rating character n maps 1 to 4 onto a text label; any other or missing character
            // gives NULL, as does a visit_status outside 1 to 3. bd is the visit's branch, whose
            // name is shown, and v_bd is the card's branch, used for the isviponly checks.
            string sqlString = @"
SELECT  A.card_id ,
        bd.branch_name ,
        dbo.fn_getName_Tel_Show('0',B.vip_name ) as vip_name,
        c.visit_subject ,
        CONVERT(VARCHAR(10), A.visit_date, 20) AS visit_date ,
        A.branch_no ,
        A.buy_emporium ,
        A.visit_content ,
        A.visit_type ,
        A.visit_oper_id ,
        CASE A.visit_status
          WHEN 1 THEN '未回访'
          WHEN 2 THEN '回访成功'
          WHEN 3 THEN '回访失败'
        END AS visit_status ,
        A.visit_id ,
        CASE SUBSTRING(A.satisfaction_degree, 1, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_1 ,
        CASE SUBSTRING(A.satisfaction_degree, 2, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_2 ,
        CASE SUBSTRING(A.satisfaction_degree, 3, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_3 ,
        CASE SUBSTRING(A.satisfaction_degree, 4, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_4 ,
        CASE SUBSTRING(A.satisfaction_degree, 5, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_5 ,
        CASE SUBSTRING(A.satisfaction_degree, 6, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_6 ,
        CASE SUBSTRING(A.satisfaction_degree, 7, 1)
          WHEN 1 THEN '很满意'
          WHEN 2 THEN '一般'
          WHEN 3 THEN '还需改进'
          WHEN 4 THEN '不满'
        END AS satisfaction_degree_7
FROM    t_rm_vip_visit AS A ,
        t_rm_vip_info AS B ,
        t_bd_branch_info as bd ,
		t_bd_branch_info as v_bd, 
        t_rm_vip_visit_master c
{0}";
            // The FROM list has no ON clauses, so these four join predicates are what keep the
            // five tables from forming a cross product. Because they are always appended, the
            // WHERE clause is always emitted.
            StringBuilder conditionSql = new StringBuilder();
            conditionSql.Append(" AND A.branch_no = bd.branch_no");
            conditionSql.Append(" AND A.visit_subjectno = c.visit_subjectno");
            conditionSql.Append(" AND a.card_id = B.card_id ");
            conditionSql.Append(" AND b.branch_no = v_bd.branch_no");
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Compares by day, as in the chart query: the yyyy-mm-dd text becomes midnight of
                // the visit's day before it is compared with the datetime parameter.
                conditionSql.Append(" AND CONVERT(VARCHAR(10), A.visit_date, 20) >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND CONVERT(VARCHAR(10), A.visit_date, 20) <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Prefix match on the visit's branch; GetParams appends the %.
                conditionSql.Append(" AND A.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("subject_no") && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                // Filters on the master table's subject number, which the join above ties to the
                // visit's.
                conditionSql.Append(" AND c.visit_subjectno LIKE @subject_no");
            }

            if (conditions.ContainsKey("visit_status") && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                conditionSql.Append(" AND A.visit_status LIKE @visit_status");
            }

            // Operator "1001" skips every access restriction. Unlike in the chart service,
            // grantBranch is computed only inside this block.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);

                // With sale_flag true, rows are limited to the card's sale_id and the card-type
                // and branch rules are skipped, but the visit-branch block below still runs.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    conditionSql.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty card-type list wins over the branch rules in both login cases
                    // below.
                    string manageType = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" without area login adds no card restriction here, and the
                    // block further down skips it as well.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(manageType))
                        {
                            conditionSql.Append(" and b.card_type in (" + manageType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            conditionSql.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            // 1=2 empties the result when there are neither card types nor granted
                            // branches.
                            conditionSql.Append(" AND 1=2");
                        }
                    }
                    else if (currentBranchNo != "0000")
                    {
                        if (!string.IsNullOrEmpty(manageType))
                        {
                            conditionSql.Append(" and b.card_type in (" + manageType + ") ");
                        }
                        else if (currentBranchTradeType == "1")
                        {
                            // IsVipOnly is indexed without ContainsKey, so it must be present
                            // whenever this path runs. The value "0" also admits cards from any
                            // branch whose isviponly is '0'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                conditionSql.Append(" AND ( v_bd.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else
                            {
                                conditionSql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // When the trade type is not "1", IsVipOnly "0" keeps cards from
                            // isviponly '0' branches. Otherwise, cards must come from a granted
                            // branch that has isviponly '1'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                conditionSql.Append(" AND v_bd.isviponly='0'");
                            }
                            else
                            {
                                conditionSql.Append(" AND v_bd.isviponly='1'");
                                conditionSql.Append(" AND b.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }

                // Filters on the first four characters of the visit's branch when
                // vip_otherbranch_qty reads "0" or IsVipOnly is "1". A header branch widens the
                // set through t_bd_branch_info, and an empty grantBranch yields 1=2.
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    //判断是否有查看其它门店VIP卡的权限
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            if (IsBranchHeader(currentBranchNo))
                            {
                                conditionSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                conditionSql.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                            }
                        }
                        else
                        {
                            conditionSql.Append(" AND 1=2");
                        }
                    }
                }
            }

            // conditionSql always holds the join predicates, so the WHERE 1=1 form is always taken
            // here.
            string condition = conditionSql.Length > 0
                ? string.Format(" WHERE 1=1 {0}", conditionSql)
                : "";

            // {0} is the only placeholder; a literal brace in sqlString would make string.Format
            // throw.
            string result = string.Format(sqlString, condition);
            return result;
        }

        /// <summary>
        /// Supplies no summation expression for this listing.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return null;
        }

        /// <summary>
        /// 获取满意度回访的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Uses the same tests as GetSqlString so that each @name there is bound. No @detail
            // parameters are needed, because this query uses none.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                sqlParams.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // If endDate is today or later and the caller supplied a time, that time is
                    // bound; otherwise the end of the given day is. Because visit days compare as
                    // midnight, both choices include every visit on the end day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("subject_no") && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                // The % makes this a prefix match on the subject number.
                sqlParams.Add(new SqlParameter("@subject_no", conditions["subject_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("visit_status") && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@visit_status", conditions["visit_status"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // A missing sale_id binds an empty string, which matches only cards whose sale_id
                // is empty.
                sqlParams.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") ? Convert.ToString(conditions["sale_id"]) : ""));
            }

            return sqlParams;
        }

        /// <summary>
        /// 获取满意度按满意度排序
        /// </summary>
        /// <returns>满意度按满意度排序</returns>
        protected override string GetDefaultSort()
        {
            // Orders rows by visit id.
            return "visit_id asc";
        }

        /// <summary>
        /// 根据满意度主题查询主题对应的细分项
        /// </summary>
        /// <param name="subjectNo">主题编号</param>
        /// <returns>满意度主题对应的细分项</returns>
        public List<string> QuerySubjectDetails(string subjectNo)
        {
            // SqlQuery<string> maps the single visit_detail column to strings. subjectNo is used
            // as given, so without wildcards it matches one subject number exactly. With no ORDER
            // BY, rows come in server order.
            List<string> details = this.Repository.Database.SqlQuery<string>(
                "SELECT visit_detail FROM t_rm_vip_visit_detail WHERE visit_subjectno LIKE @subject_no",
                new SqlParameter("@subject_no", subjectNo)).ToList();

            return details;
        }
    }
}
