/*
 * Builds a member detail report by running a stored procedure and reading its output from a global
 * temporary table in the same SQL batch. GetSPSqlString and GetSPParams supply the procedure call
 * and its parameters. GetSqlString supplies the select over ##RptVipAgeClsComseqAnalysisDetail.
 * Query wraps that select in common table expressions to sort, filter and page the rows.
 * CreateReportSum wraps the same select to count them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using System.Data;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipAgeClsComseqAnalysisDetailAppService : BaseReportAppService<RptVipAgeClsComseqAnalysisDetailDTO>
    {
        /// <summary>
        /// Each parameter is added only when its key is in conditions, so an empty conditions
        /// dictionary yields an empty list. The time, operator, branch and area arguments are not
        /// read here.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time,
          string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            var lstSQLParameter = new List<SqlParameter>();
            if (conditions.ContainsKey("condType"))
            {
                lstSQLParameter.Add(new SqlParameter("@cond_type", conditions["condType"].ToObject<string>()));
            }
            if (conditions.ContainsKey("tempTable"))
            {
                lstSQLParameter.Add(new SqlParameter("@temp_table", conditions["tempTable"].ToObject<string>()));
            }

            return lstSQLParameter;
        }

        protected override string GetSPSqlString()
        {
            // The named parameters are bound from the list that GetSPParams builds.
            return "execute pr_vip_active_itemcls_vipinfo @cond_type=@cond_type,@temp_table=@temp_table;";
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo,
            string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // The name and mobile columns pass through a database function with a mode argument of
            // '0' or '1'. Query and CreateReportSum put the procedure call before this select in
            // one batch.
            return @"select 
                        card_id,
                        dbo.fn_getName_Tel_Show('0',vip_name) as vip_name,
                        vip_sex,
                        birthday,
                        dbo.fn_getName_Tel_Show('1',mobile) as mobile,
                        live_place,
                        saledate_one,
                        saledate_two,
                        saledate_three,
                        saledate_last,
                        branch_no,
                        branch_name,
                        oper_date,
                        sale_id,
                        sale_name
                    from ##RptVipAgeClsComseqAnalysisDetail";
        }

        /// <summary>
        /// The batch runs the procedure, wraps this select as det, and numbers its rows in ret from
        /// 1 by the chosen sort. It then keeps rows whose rn falls between beginPosition and
        /// endPosition inclusive; for example, 11 and 20 return the eleventh through twentieth
        /// rows.
        /// </summary>
        public override List<RptVipAgeClsComseqAnalysisDetailDTO> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSql = GetSPSqlString();
            var paras = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            GetParams(conditions, time);
            string defSort = GetDefaultSort();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }
            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }
            string realSort = defSort;
            // A caller's sort is used only if it holds nothing but word characters, whitespace,
            // commas and dots; otherwise the default "card_id asc" stays.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$"))
            {
                realSort = sort;
            }

            // ASC or DESC is appended only when sort is non-empty. A null sort gives "ORDER BY
            // card_id asc", while sort "birthday" with asc false gives "ORDER BY birthday DESC". A
            // null begin or end position drops that bound.
            var dynSql = string.Format("{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}", spSql, sql, realSort, string.IsNullOrEmpty(sort) ? "" : (asc ? "ASC" : "DESC"), string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter), beginPosition == null ? "" : string.Format(" AND rn >= {0}", beginPosition.Value), endPosition == null ? "" : string.Format(" AND rn <= {0}", endPosition.Value));
            var rst = Repository.Database.SqlQuery<RptVipAgeClsComseqAnalysisDetailDTO>(dynSql, paras.ToArray());
            var lst = rst.ToList();

            return lst;
        }


        /// <summary>
        /// Counts the rows that remain after the same filter, using the same procedure call and
        /// select as Query, with no paging or sort.
        /// </summary>
        public override ReportSumDTO<RptVipAgeClsComseqAnalysisDetailDTO> CreateReportSum(
            Dictionary<string, JToken> conditions, string currentOperId,
            string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            var result = new ReportSumDTO<RptVipAgeClsComseqAnalysisDetailDTO>();

            string spSql = GetSPSqlString();
            var paras = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSql))
            {
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            }
            string sql = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSql = GetSumSqlString();

            string filter = string.Empty;
            if (conditions.ContainsKey("filter"))
            {
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            }

            if (string.IsNullOrEmpty(sql))
            {
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);
            }

            // GetSumSqlString returns empty here, so the select holds only COUNT(1) AS total.
            var dynSql = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}", spSql, sql, string.IsNullOrEmpty(sumSql) ? "" : ("," + sumSql), string.IsNullOrEmpty(filter) ? "" : string.Format("AND {0}", filter));

            // The parameters come from a fresh GetSPParams call, and SqlDataAdapter.Fill opens the
            // connection if it is closed and then closes it again.
            SqlCommand cmd = new SqlCommand(dynSql, Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(paras.ToArray());
            DataTable dt = new DataTable();
            SqlDataAdapter sda = new SqlDataAdapter(cmd);
            sda.Fill(dt);
            // Only the first row is read. Its total is converted by SIConverter.TryInt, and its
            // remaining columns are copied onto result.row, whose level is then set to 0.
            if (dt != null && dt.Rows.Count > 0)
            {
                var row = dt.Rows[0];
                result.total = SIConverter.TryInt(row["total"]);
                base.SyncPropertyValue(result.row, row);
                result.row.level = 0;
            }

            // time is set even when no row came back.
            result.time = DateTime.Now;

            return result;
        }


        /// <summary>
        /// An empty string adds no aggregate columns after the count.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Used whenever the caller's sort is empty or fails the pattern check in Query.
            return "card_id asc";
        }
    }
}
