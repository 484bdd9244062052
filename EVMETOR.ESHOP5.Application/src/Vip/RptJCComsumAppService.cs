/*
 * Builds a report that gives, for each branch and salesperson, the approved stored-value amount
 * minus matching 'B' consumption, and a commission on that net amount. GetSqlString and GetParams
 * test the same condition keys and must stay in step: each optional filter appends a clause naming
 * a parameter, and GetParams adds that parameter under the same test. @tc is always supplied
 * because the SELECT always uses it. Branch-grant rules narrow the rows unless the operator is
 * 1001.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 配奶员提成消费明细对账
    /// 统一分店统一配奶员一条数据 
    /// </summary>
    public class RptJCComsumAppService : BaseReportAppService<RptJCComsumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Commission is the net amount times @tc when @tc is above zero, otherwise times
            // return_rate. For example, a net of 1000 with @tc 0.05 gives 50, and with @tc 0 and
            // return_rate 0.03 gives 30. Grouping includes return_rate, so one salesperson with
            // two rates at one branch yields two rows.
            string sql = @" 
  select a.branch_no,
		d.branch_name,
		a.sale_man, 
		c.sale_name as sale_man_name,
		sum(a.Real_money-isnull(b.consume_amt,0)) real_money,
	    sum(a.Real_money-isnull(b.consume_amt,0)) * (CASE when CONVERT(DECIMAL(16,2),@tc) > 0.0 then CONVERT(DECIMAL(16,2),@tc) else isnull(return_rate,0) end) tc
  from  t_rm_vip_stored a 
        left join (select sheet_no,branch_no,server_no,SUM(consume_amt) AS consume_amt  from t_rm_vip_stored_saleflow 
				   where sale_way='B'
		           group by sheet_no,branch_no,server_no) as  b on a.server_no = b.server_no AND a.sheet_no=b.sheet_no  and a.branch_no = b.branch_no
        left join t_rm_saleman c on c.sale_id = a.sale_man 
		left join t_bd_branch_info d on a.branch_no = d.branch_no  
  {0}
  group by a.branch_no,a.sale_man,return_rate,c.sale_name,d.branch_name";

            var whereSql = new StringBuilder();
            // The approval filter is always appended, so whereSql is never empty and the WHERE
            // clause is always emitted.
            whereSql.Append(" AND (a.approve_flag = '1' or a.approve_flag = '2') ");

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.approve_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.approve_date <= @endDate ");
            }
            // Salesperson and branch filters are prefix matches, because GetParams appends % to
            // both values.
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.sale_man LIKE @sale_man");
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                whereSql.Append(" AND a.branch_no LIKE @branch_no");
            }

            var branchNoStr = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 skips every restriction below and sees all branches and salespeople.
            if (currentOperId != "1001")
            {
                //非总管理员可查询自己本身及下属机构业绩
                if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
                {
                    // With sale_flag set, only rows of the salesperson passed as sale_id remain.
                    whereSql.Append(" and( a.sale_man = @sale_id ) ");
                }
                //如果选地区查询
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // The granted list is spliced into the SQL as returned by GetGrantBranch,
                        // not passed as a parameter.
                        whereSql.Append(" and left(a.branch_no,4) in (" + branchNoStr + ") ");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(branchNoStr))
                    {
                        // Trade type 1 also admits branches whose branch_header is the granted
                        // branch; other types admit only the exact four-character branch.
                        if (currentBranchTradeType == "1")
                        {
                            whereSql.AppendFormat(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = {0} or (trade_type = '1' and branch_no ={0}) )", branchNoStr);
                        }
                        else
                        {
                            whereSql.AppendFormat(" AND left(a.branch_no,4)={0}", branchNoStr);
                        }
                       
                    }
                    else
                    {
                        // With no granted branches, this always-false clause makes the report
                        // return no rows.
                        whereSql.Append(" AND 1=2");
                    }
                }
            }

            // The leading 1=1 lets every appended fragment start with AND.
            string whereClause = whereSql.Length > 0 ? string.Format(" WHERE 1=1 {0}", whereSql.ToString()) : "";

            string resultSql = string.Format(sql, whereClause);
            return resultSql;
        }
        protected override string GetSumSqlString()
        {
            // The totals row sums only real_money; tc is not totalled.
            return "SUM(real_money) AS real_money";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            // A beginDate that is present but parses to null falls back to the earliest date this
            // code builds.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? minDate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime minDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (minDate.HasValue)
                {
                    minDateTime = minDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", minDateTime));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? maxDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime maxDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (maxDate.HasValue)
                {
                    // An end date of today or later is replaced by the supplied cut-off time when
                    // one is given; otherwise it is stretched to 23:59:59 on that day, so the
                    // whole day is included.
                    if (maxDate.Value >= DateTime.Now.Date && time != null)
                    {
                        maxDateTime = time.Value;
                    }
                    else
                    {
                        maxDateTime = maxDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", maxDateTime));
            }
            //机构号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));    //代表营业员
            }
            // Added whenever sale_flag is true, even for operator 1001, whose SQL does not
            // reference it; a missing sale_id gives an empty string, which matches only an empty
            // sale_man.
            if (conditions.ContainsKey("sale_flag") && conditions["sale_flag"].ToObject<bool>())
            {
                parameters.Add(new SqlParameter("@sale_id", conditions.ContainsKey("sale_id") && conditions["sale_id"] != null ? conditions["sale_id"].ToString() : ""));
            }
            //若提成0，则取数据库中的提成
            if (conditions.ContainsKey("tc") && !string.IsNullOrEmpty(conditions["tc"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@tc", conditions["tc"].ToObject<string>().Trim()));
            }
            else
            {
                parameters.Add(new SqlParameter("@tc", "0"));
            }

            return parameters;
        }

    }


    /// <summary>
    /// Properties match the column aliases in GetSqlString's SELECT, one row per branch,
    /// salesperson and rate group.
    /// </summary>
    public class RptJCComsumDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sale_man { get; set; }
        public string sale_man_name { get; set; }
        public decimal? real_money { get; set; }
        public decimal? tc { get; set; }
    }

}
