/*
 * Builds the SQL, the parameters, a totals expression and a default sort for a chart that counts
 * VIP return-visit ratings: one row per question, with four count columns. GetSqlString builds a
 * single WHERE clause from the request conditions and from the caller's operator, branch and area
 * context. GetParams binds every @name that clause and the query use, so each condition test in
 * one must be matched by the same test in the other. GetParams also fetches the subject's detail
 * labels through QuerySubjectDetails. The four overrides are hooks of BaseReportAppService.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using EVMETOR.ISHOP4.BLL;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 满意度回访柱状图表数据
    /// </summary>
    public class VisitChartAppService : BaseReportAppService<VisitChartDTO>
    {
        /// <summary>
        /// Supplies the card-type list that, when non-empty, takes precedence over the branch rules
        /// in GetSqlString.
        /// </summary>
        private IVipSettingService _sysVipSet;
        
        /// <summary>
        /// 满意度回访
        /// </summary>
        public VisitChartAppService()
        {
            // Each instance creates its own VipSettingService.
            this._sysVipSet = new VipSettingService();
        }

        /// <summary>
        /// 获取满意度回访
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
            // Seven SELECTs are joined by UNION, one per question. Character n of
            // satisfaction_degree holds the 1–4 rating for question n. For example, "2131..." adds
            // one to count_2 in the @detail1 row, one to count_1 in @detail2, and one to count_3
            // in @detail3. A missing or non-digit character adds to none of the counts. The same
            // WHERE text fills every {0}, so all seven rows count the same set of visits.
            // @detail1..@detail7 label the rows and are always bound in GetParams; without a
            // subject_no they default to "明细n".
            string sqlString = @"
SELECT DISTINCT
        @detail1 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 1, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a 
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail2 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 2, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT DISTINCT
        @detail3 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 3, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail4 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 4, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT DISTINCT
        @detail5 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 5, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail6 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 6, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
 {0}
 UNION
 SELECT  DISTINCT
        @detail7 AS satisfaction_degree ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 1 THEN 1
                     ELSE 0
                   END), 0) AS count_1 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 2 THEN 1
                     ELSE 0
                   END), 0) AS count_2 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 3 THEN 1
                     ELSE 0
                   END), 0) AS count_3 ,
        ISNULL(SUM(CASE SUBSTRING(satisfaction_degree, 7, 1)
                     WHEN 4 THEN 1
                     ELSE 0
                   END), 0) AS count_4
 FROM   t_rm_vip_visit as a  
		inner join t_rm_vip_info as b on b.card_id = a.card_id 
		inner join t_bd_branch_info as bd on bd.branch_no = b.branch_no 
{0}";


            // Collects AND fragments that later follow "WHERE 1=1". When nothing is appended, the
            // query has no WHERE, and each of the seven rows counts every joined visit.
            StringBuilder conditionSql = new StringBuilder();
            // A key present with a JSON null value makes Trim throw, since ToObject<string> then
            // yields null. This blank test must stay identical to the one in GetParams, so that
            // @beginDate is bound exactly when this fragment is added.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // Style 20 turns visit_date into yyyy-mm-dd text, which SQL Server converts back
                // to a midnight datetime to compare with the datetime parameter. So only the
                // visit's day counts. If beginDate carries a time of day, visits on that same day
                // fall before it and are left out.
                conditionSql.Append(" AND CONVERT(VARCHAR(10), visit_date, 20) >= @beginDate ");
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // Because the visit's day becomes midnight, a visit late on the end day still
                // passes. Midnight of day D is at or before both D 23:59:59 and any time on D that
                // GetParams may bind.
                conditionSql.Append(" AND CONVERT(VARCHAR(10), visit_date, 20) <= @endDate ");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // GetParams appends %, so this is a prefix match on the visit's branch. For
                // example, "01" keeps branches "0101" and "0199".
                conditionSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            if (conditions.ContainsKey("subject_no") && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                // Prefix match on visit_subjectno; GetParams appends the %.
                conditionSql.Append(" AND visit_subjectno LIKE @subject_no");
            }
            if (conditions.ContainsKey("visit_status") && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                // Prefix match on visit_status; GetParams also appends the % here.
                conditionSql.Append(" AND visit_status LIKE @visit_status");
            }

            // Computed for every operator, though only the restriction blocks below read it, and
            // operator "1001" skips those blocks. It is pasted into the SQL both as a list inside
            // IN(...) and as a single value after =.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, false);
            // For operator "1001" no access restriction is added, so only the request filters
            // above apply.
            if (currentOperId != "1001")
            {
                // With sale_flag true, rows are limited to cards whose sale_id equals @sale_id,
                // and the card-type and branch rules in the else branch are skipped. The
                // visit-branch check further down still applies. sale_flag must convert to bool,
                // or ToObject throws.
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    conditionSql.Append(" and( b.sale_id = @sale_id ) ");
                }
                else
                {
                    // A non-empty result goes inside IN(...) and, in both login cases below, wins
                    // over every branch rule.
                    string manageType = this._sysVipSet.IsVipManageByAreaActive(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
                    // Branch "0000" without area login matches neither this test nor the next, so
                    // no card restriction is added here.
                    if (currentBranchNo == "0000" && isAreaLogin)
                    {
                        if (!string.IsNullOrEmpty(manageType))
                        {
                            conditionSql.Append(" and b.card_type in (" + manageType + ") ");
                        }
                        else if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // Compares the first four characters of the card's branch with the
                            // granted list.
                            conditionSql.Append(" AND left(b.branch_no,4) IN(" + grantBranch + ")");
                        }
                        else
                        {
                            // 1=2 is never true, so the query returns no visits when there is
                            // neither a card-type list nor any granted branch.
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
                            // IsVipOnly is indexed without a ContainsKey test, so the conditions
                            // must hold it whenever this path runs. With "0", cards from any
                            // branch whose isviponly is '0' also pass. Otherwise, only cards from
                            // branches headed by grantBranch, or equal to it with trade_type '1',
                            // pass.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                conditionSql.Append(" AND ( bd.isviponly='0' or b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") ) )");
                            }
                            else
                            {
                                conditionSql.Append(" AND b.branch_no IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                        }
                        else
                        {
                            // For a branch whose trade type is not "1": IsVipOnly "0" keeps cards
                            // of branches with isviponly '0'. Any other value keeps only cards of
                            // granted branches that have isviponly '1'.
                            if (conditions["IsVipOnly"].ToObject<string>().Trim() == "0")
                            {
                                conditionSql.Append(" AND bd.isviponly='0'");
                            }
                            else
                            {
                                conditionSql.Append(" AND bd.isviponly='1'");
                                // Both conditions apply together: the card's branch must have
                                // isviponly '1' and must also be in the granted list.
                                conditionSql.Append(" AND b.branch_no IN(" + grantBranch + ")");
                            }
                        }
                    }
                }

                // Runs for any branch other than "0000", and for "0000" under area login,
                // including the sale_flag case. It filters on the visit's branch (a.branch_no),
                // whereas the block above filters on the card's branch (b.branch_no).
                if ((currentBranchNo != "0000") || (currentBranchNo == "0000" && isAreaLogin))
                {
                    //判断是否有查看其它门店VIP卡的权限
                    if (SysSettingSrv.GetSystemValByVarId("vip_otherbranch_qty", "0") == "0" || conditions["IsVipOnly"].ToObject<string>().Trim() == "1")
                    {
                        // Applies when vip_otherbranch_qty reads "0" or IsVipOnly is "1". With no
                        // granted branches, 1=2 empties the result.
                        if (!string.IsNullOrEmpty(grantBranch))
                        {
                            // For a header branch, the allowed set widens to branches headed by
                            // grantBranch, plus grantBranch itself when its trade_type is '1'. The
                            // first four characters of the visit's branch must fall in that set.
                            if (IsBranchHeader(currentBranchNo))
                            {
                                conditionSql.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                            }
                            else
                            {
                                // A non-header branch compares the first four characters of the
                                // visit's branch directly with the granted list.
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

            // The leading 1=1 lets every fragment start with AND. For example, if only branch_no
            // is given, the result is " WHERE 1=1  AND a.branch_no LIKE @branch_no".
            string condition = conditionSql.Length > 0
                ? string.Format(" WHERE 1=1 {0}", conditionSql)
                : "";

            // {0} is the only placeholder, so a literal brace added to sqlString would make
            // string.Format throw a FormatException.
            string result = string.Format(sqlString, condition);
            return result;
        }

        /// <summary>
        /// 满意度数量汇总
        /// </summary>
        /// <returns>满意度数量汇总</returns>
        protected override string GetSumSqlString()
        {
            // The names match the count_1..count_4 aliases of the seven SELECTs, so each sum
            // totals one rating across whichever rows it is applied to. The label column is not
            // summed.
            return "SUM(count_1) AS count_1,SUM(count_2) AS count_2,SUM(count_3) AS count_3,SUM(count_4) AS count_4";
        }

        /// <summary>
        /// 获取满意度回访的参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <param name="time"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Each test below mirrors one in GetSqlString, so every @name that method emits gets a
            // value.
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank value that does not parse as a date makes ToObject throw. The 1900
                // fallback is kept only when the token yields no date.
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
                // The 9999 bound is kept only when the token yields no date.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Compare uses the server's local date. When endDate is today or later and the
                    // caller passed time, that moment becomes the bound. Since visit days compare
                    // as midnight, every visit dated up to that day still passes.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // Adding 23:59:59 to a date at midnight gives the last whole second of the
                        // end day. For example, an endDate three days back gives that day at
                        // 23:59:59. A time part in endDate would push the bound into the next day.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                sqlParams.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The % makes the LIKE a prefix match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("subject_no") && !string.IsNullOrEmpty(conditions["subject_no"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter("@subject_no", conditions["subject_no"].ToObject<string>().Trim() + "%"));

                // The detail lookup receives the trimmed subject without %, so its LIKE matches
                // that subject number exactly unless the value itself contains wildcard
                // characters. The report filter uses the prefix form.
                List<string> subjectDetails = QuerySubjectDetails(conditions["subject_no"].ToObject<string>().Trim());
                // Details fill @detail1..@detail7 in the order returned. With three details,
                // questions 4 to 7 keep their default labels, and any details past the seventh are
                // ignored.
                for (int i = 1; i <= 7; i++)
                {
                    string detail = string.Format("明细{0}", i);
                    if (i <= subjectDetails.Count)
                    {
                        // i - 1 turns the 1-based question number into the list index.
                        detail = subjectDetails[i - 1];
                    }
                    sqlParams.Add(new SqlParameter(string.Format("@detail{0}", i), detail));
                }
            }
            else
            {
                for (int i = 1; i <= 7; i++)
                {
                    sqlParams.Add(new SqlParameter(string.Format("@detail{0}", i), string.Format("明细{0}", i)));
                }
            }

            if (conditions.ContainsKey("visit_status") && !string.IsNullOrEmpty(conditions["visit_status"].ToObject<string>().Trim()))
            {
                // Prefix match value for visit_status.
                sqlParams.Add(new SqlParameter("@visit_status", conditions["visit_status"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                // When sale_id is absent, an empty string is bound, so only cards with an empty
                // sale_id match.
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
            // Sorts on the label alias, so rows follow label text rather than question number. The
            // default labels 明细1..明细7 sort in numeric order; custom detail labels may not.
            return "satisfaction_degree asc";
        }

        /// <summary>
        /// 根据满意度主题查询主题对应的细分项
        /// </summary>
        /// <param name="subjectNo">主题编号</param>
        /// <returns>满意度主题对应的细分项</returns>
        private List<string> QuerySubjectDetails(string subjectNo)
        {
            // There is no ORDER BY, so the order the server returns decides which detail labels
            // which question.
            string sql = "SELECT visit_detail FROM t_rm_vip_visit_detail WHERE visit_subjectno LIKE @subject_no";
            // Opens its own SqlConnection from the repository's connection string instead of going
            // through Repository.Database.
            SqlCommand sc = new SqlCommand(sql, new SqlConnection(this.Repository.Database.Connection.ConnectionString));
            sc.Parameters.Add(new SqlParameter("@subject_no", subjectNo));

            System.Data.DataTable dt = new System.Data.DataTable();
            SqlDataAdapter sda = new SqlDataAdapter(sc);
            // Fill opens the closed connection for the query and closes it again afterward.
            sda.Fill(dt);

            // Each visit_detail value goes through TryStr. An empty table gives an empty list,
            // which leaves all seven default labels in place.
            List<string> details = dt.AsEnumerable().Select(e => e["visit_detail"].TryStr()).ToList();
            return details;
        }
    }
}
