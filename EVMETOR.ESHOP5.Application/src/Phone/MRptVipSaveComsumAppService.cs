/*
 * Builds the SQL and parameters for a phone report of a member card's stored-value movements
 * within a recent date window, newest first, each marked as a recharge or a payment. GetSqlString
 * fills the query's {0} slot with card and branch-rights clauses. GetParams supplies the matching
 * @card_id, @beginDate and @endDate. The DTO turns the numeric type into a label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptVipSaveComsumAppService : BasePhoneReportAppService<MRptVipSaveComsumDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereQuery = new StringBuilder();

            // Rows with null or zero consum_amt are left out. oper_type 4 and 6 give type 0 and
            // any other value gives 1; for example, oper_type 4 yields 0, which typeStr shows as a
            // recharge. The rows are joined to the card's own branch through a.branch_no.
            string sql = @" SELECT 
 b.oper_type,
        b.consum_amt as save_amt ,
        b.ope_date AS oper_date ,
        (case b.oper_type WHEN 4 THEN 0 --充值
         WHEN 6 THEN 0
        else 1 end) AS type --消费
FROM    t_rm_vip_info a with(nolock) ,
        t_rm_vip_savelist b with(nolock),
		t_bd_branch_info bd with(nolock) 
 WHERE 1=1  AND a.card_id = b.card_id AND a.branch_no = bd.branch_no 
 and isnull(b.consum_amt,0)<>0 AND b.ope_date>=@beginDate AND b.ope_date<@endDate  {0}";
            // This must stay in step with the same check in GetParams so that @card_id is declared
            // exactly when it is referenced.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND a.card_id like @card_id");
            }
            // Branch rights as in the points report: each movement's own branch.
            Wsm.WsmReportSql.AppendGrant(whereQuery, currentOperId, currentBranchNo, isAreaLogin, GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true), () => IsBranchHeader(currentBranchNo), "b.branch_no");
            string resultSql = string.Format(sql, whereQuery);
            return resultSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // This gives a prefix match; for example, 8801 becomes 8801%, sent as VarChar of
                // size 20.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            }
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                string type = conditions["type"].ToObject<string>().Trim();
                // Each window ends at the start of tomorrow, so today is included. Week covers
                // today and the six days before it, month starts 30 days back and quater starts
                // three months back.
                switch (type)
                {
                    case "week":
                        parameters.Add(new SqlParameter("@beginDate", DateTime.Now.AddDays(-6).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        parameters.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        break;
                    case "month":
                        parameters.Add(new SqlParameter("@beginDate", DateTime.Now.AddDays(-30).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        parameters.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        break;
                    case "quater":
                        parameters.Add(new SqlParameter("@beginDate", DateTime.Now.AddMonths(-3).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        parameters.Add(new SqlParameter("@endDate", DateTime.Now.AddDays(1).Date) { SqlDbType = System.Data.SqlDbType.DateTime });
                        break;
                }
            }
            return parameters;
        }
        protected override string GetDefaultSort()
        {
            // Orders by the oper_date alias, newest first.
            return "oper_date DESC";
        }
    }  
    public class MRptVipSaveComsumDTO : BasePhoneReportDTO
    {
        public DateTime? oper_date { get; set; }
        public decimal? save_amt { get; set; }
        /// <summary>
        /// Filled from the query's computed 0 or 1 type column.
        /// </summary>
        public int type { get; set; }
        public string typeStr
        {
            // Maps 1 to the stored-value payment label and 0 to the recharge label; any other
            // value gives an empty string.
            get {
                switch (type)
                {
                    case 1:
                        return "储值付款";                    
                    case 0:
                        return "储值充值";
                    default:
                        return "";
                }
            }
        }
    }
}
