/*
 * Builds the summary report of approved RT return-request sheets together with the approved RO
 * return sheets whose voucher_no points back to them. A sheet with no RO still appears once,
 * through the left join, and a sheet with several ROs appears once per RO. GetSqlString and
 * GetParams work as a pair, with every @name in the filter backed by a parameter. The aggregate
 * overrides and the row DTO defined here follow the column aliases of that query.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Pur.Contract;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 供应商退货汇总表
    /// </summary>
    public class RptPurRTQuerySummaryAppService : BasePurchaseGroupReportAppService<RptPurRTQuerySummaryDTO>
    {
        /// <summary>
        /// Sheet-level values repeat on every RO row of the same sheet, so AVG keeps them at one
        /// copy while the RO-level values are SUMmed. For example, a sheet_amt of 100 on two RO
        /// rows gives 100 rather than 200, and return_qty 3 and 2 give 5.
        /// </summary>
        protected override string GetSumSqlString() {
            return @"AVG(real_qty) AS real_qty, AVG(sheet_amt) AS sheet_amt,
AVG(ret_total_amt) AS ret_total_amt, AVG(diff_amt) AS diff_amt,
SUM(return_qty) AS return_qty, SUM(return_amt) AS return_amt";
        }

        /// <summary>
        /// 已审核退货申请单（RT）每单一行，另按引用它的已审核采购退货单（RO，voucher_no）各一行；
        /// 退货数量金额取正（同采退报表），diff_amt 为申请金额减已退金额，终止人与时间取终止时记下的修改人与时间
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo) {
            // diff_amt is computed in the outer query from the derived table t. With sheet_amt 100
            // and ret_total_amt 60 it is 40; with no RO, ret_total_amt is null and counts as 0, so
            // diff_amt is 100. ret_total_amt adds up all matching ROs for each row, while
            // return_amt and return_qty cover only that row's RO and are null when there is none.
            string sql = @"SELECT t.*, isnull(t.sheet_amt,0) - isnull(t.ret_total_amt,0) AS diff_amt FROM (
SELECT  m.sheet_no, m.order_status, m.branch_no, branch_name = (select branch_name from t_bd_branch_info where branch_no = m.branch_no),
        m.supcust_no, dbo.fn_get_sup_name(m.supcust_no,'S') AS sup_name, m.sheet_amt,
        real_qty = (select sum(real_qty) from t_pm_sheet_detail where sheet_no = m.sheet_no),
        ret_total_amt = (select sum(d2.real_qty * d2.valid_price)*-1 from t_pm_sheet_detail d2 join t_pm_sheet_master r2 on d2.sheet_no = r2.sheet_no
                         where r2.trans_no = 'RO' and r2.approve_flag = '1' and r2.voucher_no = m.sheet_no),
        m.pay_date, m.oper_id, dbo.fn_get_oper_name(m.oper_id) AS oper_name, m.oper_date,
        m.confirm_man, dbo.fn_get_oper_name(m.confirm_man) AS confirm_name, m.work_date,
        CASE m.order_status WHEN '3' THEN m.modified_id END AS stop_id,
        CASE m.order_status WHEN '3' THEN dbo.fn_get_oper_name(m.modified_id) END AS stop_name,
        CASE m.order_status WHEN '3' THEN m.modified_date END AS stop_date,
        r.sheet_no AS ret_sheet_no, r.branch_no AS ret_branch_no,
        ret_branch_name = (select branch_name from t_bd_branch_info where branch_no = r.branch_no),
        return_amt = (select sum(real_qty * valid_price)*-1 from t_pm_sheet_detail where sheet_no = r.sheet_no),
        return_qty = (select sum(real_qty)*-1 from t_pm_sheet_detail where sheet_no = r.sheet_no),
        dbo.fn_get_oper_name(r.confirm_man) AS ret_confirm_name, r.work_date AS ret_work_date
FROM    t_pm_sheet_master m
        LEFT JOIN t_pm_sheet_master r ON r.voucher_no = m.sheet_no AND r.trans_no = 'RO' AND r.approve_flag = '1'
WHERE   1=1 {0}) t";
            // Always present, so GetParams must always add @begin_date and @end_date.
            StringBuilder sqlWhere = new StringBuilder(" AND m.trans_no = 'RT' AND m.approve_flag='1' AND m.work_date BETWEEN @begin_date AND @end_date");
            // A condition counts when its key exists and its trimmed text is non-empty. It must
            // stay in step with the tests in GetParams, or a LIKE will name a missing parameter.
            Func<string, bool> has = key => conditions.ContainsKey(key) && !string.IsNullOrEmpty(conditions[key].ToObject<string>().Trim());
            if (has("branch_no")) sqlWhere.Append(" AND m.branch_no LIKE @branch_no");
            if (has("supcust_no")) sqlWhere.Append(" AND m.supcust_no LIKE @supcust_no");
            if (has("sheet_no")) sqlWhere.Append(" AND m.sheet_no LIKE @sheet_no");
            // Any operator id other than "1001" is limited to granted branches.
            if (currentOperId != "1001")
            {
                string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
                // An empty grant list adds 1=2 and the query returns nothing; otherwise the first
                // four characters of the RT sheet's branch_no must appear in the spliced list.
                sqlWhere.Append(string.IsNullOrEmpty(grantBranch) ? " AND 1=2" : " AND left(m.branch_no,4) IN(" + grantBranch + ")");
            }
            // The SQL must contain no other literal braces, since string.Format would read them as
            // format items.
            return string.Format(sql, sqlWhere.ToString());
        }

        protected override string GetDefaultSort() {
            return "branch_no, sheet_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time) {
            List<SqlParameter> sParams = new List<SqlParameter>();

            // Same date defaults as the detail report: an open range from 1900 to 9000, and an
            // empty or unparsable date keeps its default.
            DateTime beginDate = new DateTime(1900, 1, 1);
            if(conditions.ContainsKey("beginDate")) {
                string str = conditions["beginDate"].ToString().Trim();
                DateTime parsedBegin;
                // Parsing into a separate variable leaves the default untouched when TryParse
                // fails.
                if(DateTime.TryParse(str, out parsedBegin)) beginDate = parsedBegin;
            }
            sParams.Add(new SqlParameter("@begin_date", beginDate));

            DateTime endDate = new DateTime(9000, 1, 1);
            if(conditions.ContainsKey("endDate")) {
                string str = conditions["endDate"].ToString().Trim();
                DateTime parsedEnd;
                if(DateTime.TryParse(str, out parsedEnd)) endDate = parsedEnd;
            }
            // Any time on the end date is replaced by 23:59:59 so the whole last day falls inside
            // BETWEEN.
            sParams.Add(new SqlParameter("@end_date", new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59)));

            if(conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) {
                sParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())) {
                sParams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }

            if(conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim())) {
                // sheet_no is matched anywhere in the sheet number; branch_no and supcust_no are
                // prefix matches.
                sParams.Add(new SqlParameter("@sheet_no", "%" + conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }

            return sParams;
        }

        /// <summary>
        /// Grouping by branch_no and sheet_no gathers all RO rows of one RT sheet together.
        /// </summary>
        protected override List<string> GetGroupByFields() {
            List<string> groupByFields = new List<string>();
            groupByFields.Add("branch_no");
            groupByFields.Add("sheet_no");
            return groupByFields;
        }

        protected override List<string> GetOrderByFields() {
            List<string> groupByFields = new List<string>();
            return groupByFields;
        }

        /// <summary>
        /// Unlike GetSumSqlString, every entry here is a SUM; keys must match the column aliases of
        /// GetSqlString.
        /// </summary>
        protected override Dictionary<string, SumExpression> GetSumDictionary() {
            Dictionary<string, SumExpression> sumFieldExpDic = new Dictionary<string, SumExpression>();
            sumFieldExpDic.Add("real_qty", new SumExpression("SUM(real_qty)"));
            sumFieldExpDic.Add("sheet_amt", new SumExpression("SUM(sheet_amt)"));
            sumFieldExpDic.Add("ret_total_amt", new SumExpression("SUM(ret_total_amt)"));
            sumFieldExpDic.Add("diff_amt", new SumExpression("SUM(diff_amt)"));
            sumFieldExpDic.Add("return_qty", new SumExpression("SUM(return_qty)"));
            sumFieldExpDic.Add("return_amt", new SumExpression("SUM(return_amt)"));
            return sumFieldExpDic;
        }
    }

    /// <summary>
    /// One summary row, matching an RT sheet and one of its RO sheets, with property names that
    /// follow the query aliases.
    /// </summary>
    public class RptPurRTQuerySummaryDTO : BaseReportDTO
    {
        public string sheet_no { get; set; }
        public string order_status { get; set; }

        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public decimal? sheet_amt { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? ret_total_amt { get; set; }
        public decimal? diff_amt { get; set; }
        public DateTime? pay_date { get; set; }

        public string oper_id { get; set; }
        public string oper_name { get; set; }
        public DateTime? oper_date { get; set; }
        public string confirm_man { get; set; }
        public string confirm_name { get; set; }
        public DateTime? work_date { get; set; }
        /// <summary>
        /// The stop fields are filled only when order_status is "3" and otherwise stay null.
        /// </summary>
        public string stop_id { get; set; }
        public string stop_name { get; set; }
        public DateTime? stop_date { get; set; }

        /// <summary>
        /// All ret_ fields, plus return_amt and return_qty, are null when the sheet has no matching
        /// RO.
        /// </summary>
        public string ret_sheet_no { get; set; }
        public string ret_branch_no { get; set; }
        public string ret_branch_name { get; set; }
        public decimal? return_amt { get; set; }
        public decimal? return_qty { get; set; }
        public string ret_confirm_name { get; set; }
        public DateTime? ret_work_date { get; set; }

        /// <summary>
        /// Codes "0" to "3" map to the labels below; any other value, including null, gives an
        /// empty string.
        /// </summary>
        public string status_type
        {
            get
            {
                switch (order_status)
                {
                    case "0": return "未处理";
                    case "1": return "部分处理";
                    case "2": return "已处理";
                    case "3": return "已终止";
                    default: return string.Empty;
                }
            }
        }
    }
}
