/*
 * Builds the SQL, parameters, totals expression and default sort for a report of approved 'MM'
 * sheets, summed per delivery staff member, customer class area and branch. GetSqlString fills the
 * {0} slot of a two-level query with a WHERE clause. GetParams binds the parameters that clause
 * names, and both must test the same condition keys in the same way. The inner query turns each
 * sheet into one row, taking its amount once with MAX and summing its detail quantities. The outer
 * query then sums those rows and counts the distinct sheets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Summary per staff member, area and branch: quantity, sheet amount, commission and number of
    /// distinct sheets.
    /// </summary>
    public class RptDeliveryStaffSummaryItemAppService : BaseReportAppService<RptDeliveryStaffSummaryItemDTO>
    {
        /// <summary>
        /// Optional filters collect in a StringBuilder. With none of them and no branch
        /// restriction, {0} becomes an empty string and the inner query runs with no WHERE clause.
        /// </summary>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // total_price is the commission: SUM(sheet_amt) times the staff member's return_rate,
            // e.g. 1000 × 0.05 = 50.
            string sqlString =
                                @"SELECT  s.branch_no, s.branch_name,s.other,s.supcust_clsname,s.order_man,s.name ,SUM(s.real_qty) AS real_qty,SUM(s.sheet_amt) AS sheet_amt
,s.return_rate,
SUM(s.sheet_amt)*s.return_rate AS total_price ,COUNT( DISTINCT s.sheet_no) AS qty
  FROM (
SELECT m.sheet_no, m.branch_no, x.branch_name, m.other, f.supcust_clsname, m.order_man, g.name, g.return_rate, MAX(m.sheet_amt) AS sheet_amt, SUM(t.real_qty) AS real_qty
  FROM  
t_wm_sheet_master m INNER JOIN t_wm_sheet_detail  t ON m.sheet_no=t.sheet_no AND m.trans_no='MM' AND m.approve_flag='1'
INNER  JOIN  t_bd_supcust_cls f ON f.supcust_clsno = m.other AND f.supcust_flag='C'
INNER JOIN  t_rm_delivery_staff g ON g.id = m.order_man
INNER JOIN dbo.t_bd_branch_info x ON x.branch_no=m.branch_no
 {0}
GROUP BY m.sheet_no, m.order_man, m.other,m.branch_no,x.branch_name,f.supcust_clsname,g.name,g.return_rate
) s
GROUP BY s.order_man, s.other,s.branch_no,s.branch_name,s.supcust_clsname,s.name,s.return_rate

";

            var sbConditions = new StringBuilder();

            // A filter is added only when its key is present and its trimmed text is not empty.
            // GetParams uses the same test, so each @name in the SQL has a matching parameter.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND m.valid_date >= @beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sbConditions.Append(" AND m.valid_date <= @endDate ");
            }
          
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Only the first four characters of m.branch_no are compared. @branch_no is bound
                // as the input plus "%", so input "01" matches any branch whose prefix starts with
                // "01".
                sbConditions.Append(" AND LEFT(m.branch_no,4)  LIKE @branch_no");
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // The item filter narrows the detail lines joined in, so it also changes which
                // sheets feed the sums.
                sbConditions.Append(" AND t.item_no LIKE @item_no");
            }
           
            if (conditions.ContainsKey("delivery_id") && !string.IsNullOrEmpty(conditions["delivery_id"].ToObject<string>().Trim()))
            {
                // order_man is joined to t_rm_delivery_staff.id. A prefix entered here picks every
                // staff id that begins with it.
                sbConditions.Append(" AND m.order_man LIKE @delivery_id");
            }
            if (conditions.ContainsKey("area_id") && !string.IsNullOrEmpty(conditions["area_id"].ToObject<string>().Trim()))
            {
                // m.other holds the customer class number joined to t_bd_supcust_cls, and this
                // report groups by it as the area.
                sbConditions.Append(" AND m.other LIKE @area_id");
            }
            // The granted branch list is placed into the SQL text as it is, inside IN(...), not
            // bound as a parameter.
            string sGrantBranch = this.GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);

            // Same branch-grant rules as the class report: "1001" is unrestricted, and an empty
            // grant for a "0000" area login yields no rows.
            if (currentOperId != "1001")
            {
                // isAreaLogin != false has the same meaning as isAreaLogin being true. A "0000"
                // login without area login falls through both branches and gets no branch
                // restriction.
                if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(sGrantBranch))
                    {
                        sbConditions.Append(" AND LEFT(m.branch_no,4) IN(" + sGrantBranch + ")");
                    }
                    else
                    {
                        // 1=2 is never true, so the query returns no rows at all.
                        sbConditions.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo != "0000")
                {
                    // Any login whose branch is not "0000" is always limited to the granted branch
                    // prefixes.
                    sbConditions.Append(" AND LEFT(m.branch_no,4) IN(" + sGrantBranch + ")");
                }
            }

            // Starting with 1=1 lets every appended condition begin with AND.
            string sqlConditions = sbConditions.Length > 0 ? string.Format(" WHERE 1=1     {0}", sbConditions.ToString()) : "";

            string formatSql = string.Format(sqlString, sqlConditions);

            return formatSql;
        }

        /// <summary>
        /// The names here must match the column aliases of the outer query. qty, the distinct sheet
        /// count, is left out of the totals.
        /// </summary>
        protected override string GetSumSqlString()
        {
            // return_rate is summed as well, so the totals row shows a sum of rates rather than a
            // rate.
            return @"SUM(real_qty) AS real_qty,SUM(sheet_amt) AS sheet_amt,SUM(return_rate) AS return_rate,
                    
                     SUM(total_price) AS total_price ";
        }

        /// <summary>
        /// The time argument is used only as the cut-off for an end date that is today or later.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // A begin date that reads as null falls back to 1900-01-01, which leaves the lower
                // bound effectively open.
                DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", beginTime));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // A null end date falls back to 9999-01-01, which leaves the upper bound
                // effectively open.
                DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // Today or later with a cut-off time ends at that time; earlier dates end at
                    // 23:59:59 of that day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        // A date-only value at midnight becomes 23:59:59 of that same day. This
                        // makes the <= comparison include the whole day.
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", endTime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing "%" turns LIKE into a prefix match. The same is done for item_no,
                // delivery_id and area_id.
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            
            if (conditions.ContainsKey("delivery_id") && !string.IsNullOrEmpty(conditions["delivery_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@delivery_id", conditions["delivery_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("area_id") && !string.IsNullOrEmpty(conditions["area_id"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@area_id", conditions["area_id"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Sorts on the outer query's order_man alias, so rows for the same staff id stay
            // together.
            return "order_man  desc";
        }



    }
    /// <summary>
    /// Property names repeat the column aliases of the outer SELECT. qty is the number of distinct
    /// sheets, while real_qty is the summed quantity.
    /// </summary>
    public class RptDeliveryStaffSummaryItemDTO : BaseReportDTO
    {
        public string other { get; set; }
        public string supcust_clsname { get; set; }
        public string order_man { get; set; }

       
        public string name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public Nullable<decimal> real_qty { get; set; }

        public Nullable<decimal> sheet_amt { get; set; }

        /// <summary>
        /// This is one staff member's rate on a detail row, but a sum of rates on the totals row.
        /// </summary>
        public Nullable<decimal> return_rate { get; set; }


        /// <summary>
        /// Commission, equal to sheet_amt multiplied by return_rate.
        /// </summary>
        public Nullable<decimal> total_price { get; set; }

      

        public Nullable<int> qty { get; set; }


    }
}
