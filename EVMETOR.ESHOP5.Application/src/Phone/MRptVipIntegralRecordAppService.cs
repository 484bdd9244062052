/*
 * Builds the SQL and parameters for a phone report of a member card's points movements within a
 * recent date window, newest first. GetSqlString fills the {0} slot of a fixed query with the card
 * filter and branch-rights clauses. GetParams supplies the matching @card_id, @beginDate and
 * @endDate values. The two methods must test the same conditions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public class MRptVipIntegralRecordAppService : BasePhoneReportAppService<MRptVipIntegralRecordDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            StringBuilder whereQuery = new StringBuilder();

            // integral is db_flag times acc_num, with null read as 0, so the flag sets the sign;
            // for example, db_flag -1 and acc_num 50 gives -50. Movements whose product is 0 are
            // dropped. The date, integral and type aliases match the DTO property names.
            string sql = @"  SELECT 
                                a.card_id ,
                                a.card_no ,
                                a.oper_type ,
                                a.ope_date as date ,
                                integral = a.db_flag * ISNULL(a.acc_num, 0) ,
                                a.oper_des as type
                         FROM   t_rm_vip_acclist a
                                LEFT JOIN t_rm_vip_info AS d ON a.card_id = d.card_id
		                        LEFT JOIN t_bd_branch_info b ON a.branch_no = b.branch_no
                                LEFT JOIN  t_rm_vip_info  w ON a.card_id = w.card_id
                         WHERE 1=1 and a.db_flag * ISNULL(a.acc_num, 0) <> 0 AND a.ope_date>=@beginDate AND a.ope_date<@endDate {0}";
            // This is the same test as in GetParams; if the two differed, the query would name
            // @card_id without a matching parameter, or the reverse.
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                whereQuery.Append(" AND a.card_id like @card_id");
            }
            #region 权限控制
            // An empty grant result becomes 1=2 below, which returns no rows.
            string grantBranch = GetGrantBranch(currentOperId, currentBranchNo, isAreaLogin, currentAreaNo, true);
            // Operator 1001 gets no branch clause.
            if (currentOperId != "1001")
            {
                if (currentBranchNo != "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        // Branch headers see movements from branches under them, plus the grant
                        // branch itself when its trade_type is 1; others see only movements whose
                        // four-character branch prefix equals grantBranch.
                        if (IsBranchHeader(currentBranchNo))
                        {
                            whereQuery.Append(" AND left(a.branch_no,4) IN( select branch_no from t_bd_branch_info where branch_header = " + grantBranch + " or (trade_type = '1' and branch_no =" + grantBranch + ") )");
                        }
                        else
                        {
                            whereQuery.Append(" AND left(a.branch_no,4)=" + grantBranch);
                        }
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000" && isAreaLogin != false)
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereQuery.Append(" AND left(a.branch_no,4) IN(" + grantBranch + ")");
                        whereQuery.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where trade_type='1' )");
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }
                }
                else if (currentBranchNo == "0000")
                {
                    if (!string.IsNullOrEmpty(grantBranch))
                    {
                        whereQuery.Append(" AND left(a.branch_no,4) NOT IN( select branch_no from t_bd_branch_info where branch_header != '0000' or trade_type='1' )");
                    }
                    else
                    {
                        whereQuery.Append(" AND 1=2");
                    }

                }
            }
            #endregion
            // {0} is the only placeholder, so the appended clauses land at the end of the WHERE.
            string resultSql = string.Format(sql, whereQuery);
            return resultSql;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trimmed card id gets a trailing % for a prefix match; for example, 8801
                // becomes 8801%.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%") { SqlDbType = System.Data.SqlDbType.VarChar, Size = 20 });
            }
            if (conditions.ContainsKey("type") && !string.IsNullOrEmpty(conditions["type"].ToObject<string>().Trim()))
            {
                string type = conditions["type"].ToObject<string>().Trim();
                // Each window ends at the start of tomorrow, so all of today passes the query's <
                // @endDate. For example, on the 10th, week runs from the 4th up to the 11th, month
                // starts 30 days back and quater starts three months back.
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
            return "date desc";
        }
    }

    /// <summary>
    /// The property names match the query's aliases, so each column maps onto its property.
    /// </summary>
    public class MRptVipIntegralRecordDTO : BasePhoneReportDTO
    {
        public DateTime? date { get; set; }
        public decimal? integral { get; set; }
        public string type { get; set; }
    }
}
