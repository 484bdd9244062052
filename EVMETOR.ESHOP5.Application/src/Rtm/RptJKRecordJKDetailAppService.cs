/*
 * Builds the query text, SQL parameters, totals expression and default sort for a payment-in
 * detail report over approved t_rm_payin_master sheets, as overrides of BaseReportAppService
 * hooks. GetSqlString fills a grouped query that sums par_value times rate per sheet and cashier.
 * It adds optional date, branch, cashier and payment-way filters, then limits rows to the branches
 * the caller may see. GetParams supplies a value for each placeholder GetSqlString adds, using the
 * same key-present-and-non-blank test, so the two methods must be changed together.
 * RptJKRecordJKDetailDTO receives a subset of the selected columns by matching names.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///　缴款明细表AppService
    /// </summary>
    public class RptJKRecordJKDetailAppService : BaseReportAppService<RptJKRecordJKDetailDTO>
    {
        /// <summary>
        /// 获取Sql
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回值</returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The {0} slot sits between the joins and GROUP BY and receives the WHERE clause; the
            // SQL has no other braces, so string.Format leaves it intact. Grouping includes
            // casher_id, so a sheet paid in by two cashiers yields two rows, each summing its own
            // par_value*rate, and ISNULL turns an all-null sum into 0.
            string sql = @" 
SELECT t_rm_payin_master.sheet_no,   
         t_rm_payin_master.trans_no,   
         t_rm_payin_master.branch_no, 
         branch_name = t_bd_branch_info.branch_name,
         sell_date=t_rm_payin_master.selldate,   
         t_rm_payin_master.oper_date,   
         t_rm_payin_master.payin_date,   
         t_rm_payin_master.oper_id,  
         casher_name =t_sys_operator.oper_name,
         t_rm_payin_detail.casher_id,   
         t_rm_payin_master.confirm_man,   
         t_rm_payin_master.work_date,   
         t_rm_payin_master.posid,
		   ISNULL(sum(t_rm_payin_detail.par_value*t_rm_payin_detail.rate),0) as payin_amount
    FROM t_rm_payin_master
    INNER JOIN t_rm_payin_detail ON t_rm_payin_master.sheet_no = t_rm_payin_detail.sheet_no
    LEFT JOIN t_bd_branch_info ON t_bd_branch_info.branch_no=t_rm_payin_master.branch_no
    LEFT JOIN t_sys_operator ON t_sys_operator.oper_id= t_rm_payin_detail.casher_id    
    {0}
    GROUP BY t_rm_payin_master.sheet_no,   
             t_rm_payin_master.trans_no,   
             t_rm_payin_master.branch_no,   
             t_bd_branch_info.branch_name,
             t_rm_payin_master.selldate,   
             t_rm_payin_master.oper_date,   
             t_rm_payin_master.payin_date,   
             t_rm_payin_master.oper_id,   
             t_rm_payin_detail.casher_id,  
             t_sys_operator.oper_name, 
             t_rm_payin_master.confirm_man,   
             t_rm_payin_master.work_date,   
             t_rm_payin_master.posid ";
            // Every fragment starts with AND so it can follow "WHERE 1=1"; the approval filter is
            // always the first fragment.
            StringBuilder where = new StringBuilder();

            where.Append(" AND t_rm_payin_master.approve_flag = '1'");

            // 缴款日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payin_master.selldate >= @beginDate ");
            }
            // Both date bounds compare against selldate; GetParams moves the end bound to the end
            // of the day, so rows from the whole last day are included.
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payin_master.selldate <= @endDate ");
            }
            // Branch and cashier use LIKE because GetParams appends %, making them prefix matches:
            // a branch_no of "01" matches "0101" and "0102".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payin_master.branch_no LIKE @branch_no");
            }
            // 收款员编码
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payin_detail.casher_id LIKE @casher_no");
            }
            // 付款方式
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                where.Append(" AND t_rm_payin_detail.pay_way = @pay_way");
            }

            // branchNo is concatenated into the SQL text rather than passed as a parameter, so the
            // scope clauses below rely on it already being valid SQL: a single value in the header
            // branches and a list usable inside IN(...) in the area branch.
            string branchNo = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // When currentOperId is "1001", no branch scope is added and every approved sheet that
            // passes the filters is returned.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    // An empty grant appends "1=2", which returns no rows instead of leaving the
                    // scope open.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        // Header case keeps sheets whose first four branch_no characters name a
                        // branch with branchNo as header, or branchNo itself when its trade_type
                        // is '1'; otherwise the four-character prefix must equal branchNo.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            where.Append(" AND left(t_rm_payin_master.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + branchNo + " or (trade_type = '1' and branch_no =" + branchNo + ") )");
                        }
                        else
                        {
                            where.Append(" AND left(t_rm_payin_master.branch_no,4)=" + branchNo);
                        }
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    // Reached when currentBranchNo is "0000" and isAreaLogin is true: keeps only
                    // the granted list and then drops any branch whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(t_rm_payin_master.branch_no,4) IN(" + branchNo + ")");
                        where.Append(" AND left(t_rm_payin_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    // Reached for "0000" without area login; branchNo is only tested for
                    // emptiness, and the filter drops branches whose branch_header is not '0000'
                    // or whose trade_type is '1'.
                    if (!string.IsNullOrEmpty(branchNo))
                    {
                        where.Append(" AND left(t_rm_payin_master.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        where.Append(" AND 1=2");
                    }
                }
            }

            string w = where.Length > 0 ? string.Format(" WHERE 1=1 {0}", where.ToString()) : "";

            string str = string.Format(sql, w);

            return str;
        }

        /// <summary>
        /// 获取需要统计的列
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            // Totals over payin_amount, the alias the grouped query produces, so renaming that
            // alias means changing this expression too.
            return "SUM(payin_amount) AS payin_amount";
        }

        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// 获取Sql参数列表
        /// </summary>
        /// <param name="conditions">参数</param>
        /// <returns>返回sql</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Parameter names must match the @ placeholders GetSqlString appends under the same
            // conditions.
            List<SqlParameter> sqlParam = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["beginDate"].ToObject<DateTime?>();
                // Fallback floor used when the token yields no date, so @beginDate still gets a
                // value.
                DateTime beginDate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    beginDate = date.Value;
                }

                sqlParam.Add(new SqlParameter("@beginDate", beginDate));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? date = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (date.HasValue)
                {
                    // Example: an end date of yesterday becomes yesterday 23:59:59; an end date of
                    // today or later uses time when it is supplied, so the range stops at that
                    // moment; with time null it also gets 23:59:59.
                    if (DateTime.Compare(date.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = date.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlParam.Add(new SqlParameter("@endDate", endDate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE into a prefix match; casher_no below works the
                // same way.
                sqlParam.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("casher_no") && !string.IsNullOrEmpty(conditions["casher_no"].ToObject<string>().Trim()))
            {
                sqlParam.Add(new SqlParameter("@casher_no", conditions["casher_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("pay_way") && !string.IsNullOrEmpty(conditions["pay_way"].ToObject<string>().Trim()))
            {
                // pay_way gets no %, matching the = comparison in the SQL.
                sqlParam.Add(new SqlParameter("@pay_way", conditions["pay_way"].ToObject<string>().Trim()));
            }

            return sqlParam;
        }

        
    }
    /// <summary>
    /// 缴款明细表DTO
    /// </summary>
    public class RptJKRecordJKDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// Properties bind by name to the SELECT columns; columns such as trans_no and oper_id have
        /// no property here.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string sheet_no { get; set; }
        public string casher_id { get; set; }
        public string casher_name { get; set; }
        /// <summary>
        /// sell_date matches the alias that renames t_rm_payin_master.selldate in the SELECT.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? sell_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? payin_date { get; set; }
        /// <summary>
        /// Receives the ISNULL-wrapped sum, so a grouped row carries 0 rather than null.
        /// </summary>
        public decimal? payin_amount { get; set; }
    }
}
