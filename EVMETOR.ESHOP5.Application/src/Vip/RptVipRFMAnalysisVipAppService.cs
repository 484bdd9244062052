/*
 * Lists members with their RFM flags and segment. One batch EXECs dbo.pr_vip_rfm_analyze with
 * date, branch and segment parameters, then selects from the global temporary table
 * ##RptVipRFMAnalysisVip. Query and CreateReportSum override the base to put the EXEC in front of
 * the paged or counted SELECT and bind only the GetSPParams list. HandleExportDatas rewrites flags
 * as arrows and segment letters as Chinese labels, for exported rows only.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipRFMAnalysisVipAppService : BaseReportAppService<RptVipRFMAnalysisVipDTO>
    {
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // Name goes through fn_getName_Tel_Show with '0' and mobile with '1'. vip_sex, the
            // flags and vip_type come out as stored in the temporary table.
            var sqlstr = " select card_id, dbo.fn_getName_Tel_Show('0',vip_name) as vip_name," +
                "vip_sex, dbo.fn_getName_Tel_Show('1', mobile) as mobile, " +
                "r_flag, f_flag, m_flag,vip_type from ##RptVipRFMAnalysisVip ";
            return sqlstr;
        }

        protected override string GetDefaultSort()
        {
            return "card_id";
        }


        protected override string GetSumSqlString()
        {
            // Empty, so the summary holds only the row count.
            return "";
        }

        protected override string GetSPSqlString()
        {
            // @vipType is always supplied by GetSPParams, defaulting to %, so the call never lacks
            // it.
            var sqlstr = " EXEC dbo.pr_vip_rfm_analyze @from = @beginDate, @to = @endDate, @branch_no = @branchNo, @vip_type = @vipType";
            return sqlstr;
        }

        protected override void HandleExportDatas(List<RptVipRFMAnalysisVipDTO> lst)
        {
            foreach (var item in lst)
            {
                // Each flag becomes ↓ only for "N"; any other value, null included, becomes ↑.
                if (item.f_flag == "N")
                {
                    item.f_flag = "↓";
                }
                else
                {
                    item.f_flag = "↑";
                }

                if (item.m_flag == "N")
                {
                    item.m_flag = "↓";
                }
                else
                {
                    item.m_flag = "↑";
                }

                if (item.r_flag == "N")
                {
                    item.r_flag = "↓";
                }
                else
                {
                    item.r_flag = "↑";
                }

                // Letters A to D map to the four important-member segments (value, development,
                // retention, win-back) and E to H to the same four general-member segments. Any
                // other code is left unchanged.
                switch (item.vip_type)
                {
                    case "A":
                        item.vip_type = "重要价值会员";
                        break;
                    case "B":
                        item.vip_type = "重要发展会员";
                        break;
                    case "C":
                        item.vip_type = "重要保持会员";
                        break;
                    case "D":
                        item.vip_type = "重要挽留会员";
                        break;
                    case "E":
                        item.vip_type = "一般价值会员";
                        break;
                    case "F":
                        item.vip_type = "一般发展会员";
                        break;
                    case "G":
                        item.vip_type = "一般保持会员";
                        break;
                    case "H":
                        item.vip_type = "一般挽留会员";
                        break;
                    default:
                        break;
                }
            }
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var paras = new List<System.Data.SqlClient.SqlParameter>();


            // Fallbacks, used when a date is absent or parses to null.
            var beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            var endDate = new DateTime(9999, 1, 1, 0, 0, 0);


            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDateCon = conditions["beginDate"].ToObject<DateTime?>();
                if (beginDateCon != null)
                {
                    beginDate = beginDateCon.Value;
                }

            }
            // Sent as yyyy-MM-dd text, dropping any time of day.
            paras.Add(new System.Data.SqlClient.SqlParameter("@beginDate", beginDate.ToString("yyyy-MM-dd")));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDateCon = conditions["endDate"].ToObject<DateTime?>();
                if (endDateCon != null)
                {
                    // Query and CreateReportSum pass a null time, so a past or present end date
                    // always becomes 23:59:59 of that day.
                    if (DateTime.Compare(endDateCon.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = endDateCon.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paras.Add(new System.Data.SqlClient.SqlParameter("@endDate", endDate.ToString("yyyy-MM-dd HH:mm:ss")));



            if (conditions.ContainsKey("branchNo") && !string.IsNullOrEmpty(conditions["branchNo"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branchNo", conditions["branchNo"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@branchNo", "%"));
            }
            // The segment code gets a trailing % like the branch, or a lone % when none is given,
            // so both procedure arguments are always present.
            if (conditions.ContainsKey("vipType") && !string.IsNullOrEmpty(conditions["vipType"].ToObject<string>().Trim()))
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@vipType", conditions["vipType"].ToObject<string>().Trim() + "%"));
            }
            else
            {
                paras.Add(new System.Data.SqlClient.SqlParameter("@vipType", "%"));
            }
            return paras;

        }


        public override List<RptVipRFMAnalysisVipDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            var spSqlString = GetSPSqlString();
            // Built before the SQL, with time passed as null whatever the caller gave.
            var spParams = GetSPParams(conditions, default(DateTime?), currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }


            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var paras = GetParams(conditions, time);
            var defaultSort = GetDefaultSort();
            var filter = string.Empty;

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            string realSort = defaultSort;
            // Only sorts made of letters, digits, underscores, dots, commas and whitespace are
            // inlined; others fall back to card_id.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[A-Za-z0-9_\.,\s]+$"))
            {
                realSort = sort;
            }
            // Positions are inclusive, so beginPosition 1 and endPosition 50 return rn 1 to 50.
            // Without either bound every row is returned.
            var realSql = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}",
                spSqlString,
                sql,
                realSort,
                !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "",
                beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : "",
                endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");


            //执行查询数据列表
            var queryDbPrice = Repository.Database.SqlQuery<RptVipRFMAnalysisVipDTO>(realSql, spParams.ToArray());
            // Enumerating runs the procedure and the SELECT together.
            var lst = queryDbPrice.ToList();

            return lst;
        }

        public override ReportSumDTO<RptVipRFMAnalysisVipDTO> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var summaryResult = new ReportSumDTO<RptVipRFMAnalysisVipDTO>();

            var spSqlString = GetSPSqlString();
            var spParams = GetSPParams(conditions, default(DateTime?), currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlString))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }

            var sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            var sumSql = GetSumSqlString();
            var filter = string.Empty;

            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // Counts the filtered rows after running the procedure in the same batch.
            var sumSqlstr = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}",
                spSqlString,
                sql,
                !string.IsNullOrEmpty(sumSql) ? ("," + sumSql) : "",
                !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");
            // Uses the repository connection; Fill opens and closes it if it was closed.
            var sumCmd = new System.Data.SqlClient.SqlCommand(sumSqlstr, Repository.Database.Connection as System.Data.SqlClient.SqlConnection);
            sumCmd.Parameters.AddRange(spParams.ToArray());
            var sumTable = new System.Data.DataTable();
            var sumAdp = new System.Data.SqlClient.SqlDataAdapter(sumCmd);
            sumAdp.Fill(sumTable);
            // With rows present, total and any matching columns come from the first row and level
            // is set to 0; otherwise total stays at its default.
            if (sumTable != null && sumTable.Rows.Count > 0)
            {
                var dr = sumTable.Rows[0];
                summaryResult.total = SIConverter.TryInt(dr["total"]);
                SyncPropertyValue(summaryResult.row, dr);
                summaryResult.row.level = 0;
            }

            summaryResult.time = DateTime.Now;
            return summaryResult;
        }
    }
}
