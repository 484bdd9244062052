/*
 * Lists the members of a VIP marketing group as a paged report and counts them. Query and
 * CreateReportSum each send one SQL batch: the pr_vip_marketing_group_vip_fetch call from
 * GetSPSqlString, with the parameters from GetSPParams, followed by a CTE over the select from
 * GetSqlString, which reads the ##VipMarketingGroupVips temporary table. Query numbers those rows
 * with ROW_NUMBER, applies the caller's filter and returns the requested page. CreateReportSum
 * counts the same filtered rows. The request classes mirror most procedure parameters, and the
 * SMS, label and salesperson requests extend the fetch request with their own data.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using System.Text.RegularExpressions;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 获取会员营销组会员请求model
    /// </summary>
    public class VipMarketingGroupVipsFetchRequest
    {
        public decimal group_no { get; set; }

        public string login_branch_no { get; set; }

        public string is_area_login { get; set; }

        public string is_vip_manage_by_area { get; set; }

        public string current_branch_trade_type { get; set; }


        /// <summary>
        /// 是否会员
        /// </summary>
        public string is_vip_only { get; set; }

        /// <summary>
        /// 是否有导购
        /// </summary>
        public string sale_flag { get; set; }

        /// <summary>
        /// 导购员
        /// </summary>
        public string sale_id { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }
    }
    /// <summary>
    /// 发送短信请求model
    /// </summary>
    public class VipMarketingGroupSendSMSRequest : VipMarketingGroupVipsFetchRequest
    {
        public string title { get; set; }

        public string content { get; set; }

        public string loan { get; set; }
    }
    /// <summary>
    /// 派发会员标签
    /// </summary>
    public class VipMarketingGroupPasteLabelRequest : VipMarketingGroupVipsFetchRequest
    {
        public List<VipLabelTDTO> labels { get; set; }

    }
    /// <summary>
    /// 分配导购员请求model
    /// </summary>
    public class VipMarketingGroupAllocationSalemanRequest : VipMarketingGroupVipsFetchRequest
    {
        public string new_sale_id { get; set; }
    }
    /// <summary>
    /// 获取会员营销组会员返回model
    /// </summary>
    public class VipMarketingGroupVipsFetchResponse : BaseReportDTO
    {
        /// <summary>
        /// Property names follow the result columns, because SqlQuery in Query maps columns to
        /// these properties by name.
        /// </summary>
        public string card_id { get; set; }

        public string card_type { get; set; }

        public string card_no { get; set; }

        public string vip_name { get; set; }

        public string vip_sex { get; set; }

        public string mobile { get; set; }

        public DateTime? birthday { get; set; }

        public DateTime? oper_date { get; set; }

        public DateTime? first_baby_birthday { get; set; }

        public DateTime? second_baby_birthday { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string sale_id { get; set; }

        public string sale_name { get; set; }
    }

    /// <summary>
    /// 会员营销组会员查询
    /// </summary>
    public class VipMarketingGroupVipsAppService : BaseReportAppService<VipMarketingGroupVipsFetchResponse>
    {
        /// <summary>
        /// Turns the JSON conditions into the procedure's parameters. A key that is present is
        /// converted. A missing key, or a string key whose value converts to null, becomes
        /// DBNull.Value, because ?? binds tighter than ?: and so checks only the converted value.
        /// The time, operator, branch and area arguments are not used here.
        /// </summary>
        protected override List<SqlParameter> GetSPParams(Dictionary<string, JToken> conditions, DateTime? time, string currentOperId, string currentBranchNo, bool isAreaLogin, string currentAreaNo)
        {
            List<SqlParameter> parms = new List<SqlParameter>();
            // groupNo has no null fallback: its token is converted straight to decimal.
            parms.Add(new SqlParameter("@group_no", conditions.ContainsKey("groupNo") ? (object)conditions["groupNo"].ToObject<decimal>() : DBNull.Value));
            parms.Add(new SqlParameter("@login_branch_no", conditions.ContainsKey("loginBranchNo") ? (object)conditions["loginBranchNo"].ToObject<string>() ?? DBNull.Value : DBNull.Value));
            parms.Add(new SqlParameter("@is_area_login", conditions.ContainsKey("isAreaOper") ? (object)conditions["isAreaOper"].ToObject<string>() ?? DBNull.Value : DBNull.Value));
            parms.Add(new SqlParameter("@current_branch_trade_type", conditions.ContainsKey("tradeType") ? (object)conditions["tradeType"].ToObject<string>() ?? DBNull.Value : DBNull.Value));
            parms.Add(new SqlParameter("@is_vip_only", conditions.ContainsKey("isVipOnly") ? (object)conditions["isVipOnly"].ToObject<string>() ?? DBNull.Value : DBNull.Value));
            parms.Add(new SqlParameter("@sale_flag", conditions.ContainsKey("saleFlag") ? (object)conditions["saleFlag"].ToObject<string>() ?? DBNull.Value : DBNull.Value));

            parms.Add(new SqlParameter("@sale_id", conditions.ContainsKey("saleId") ? (object)conditions["saleId"].ToObject<string>() ?? DBNull.Value : DBNull.Value));
            parms.Add(new SqlParameter("@oper_id", conditions.ContainsKey("operId") ? (object)conditions["operId"].ToObject<string>() ?? DBNull.Value : DBNull.Value));

            // Read from system settings on every call, with "0" passed as the default; the
            // request's is_vip_manage_by_area is not consulted.
            string manageByArea = _sysSetSrv.GetSystemValByVarId("vip_manage_by_area", "0");
            parms.Add(new SqlParameter("@is_vip_manage_by_area", manageByArea));

            // @flag is fixed at "0" for both the list query and the count.
            parms.Add(new SqlParameter("@flag", "0"));
            return parms;
        }

        /// <summary>
        /// Each argument named here needs a matching entry from GetSPParams, since the batch
        /// references every parameter by name, so a new procedure argument must be added in both
        /// places.
        /// </summary>
        protected override string GetSPSqlString()
        {
            System.Text.StringBuilder sbSQL = new System.Text.StringBuilder();
            sbSQL.Append(" execute pr_vip_marketing_group_vip_fetch ");
            sbSQL.Append(" @group_no=@group_no");
            sbSQL.Append(" ,@login_branch_no=@login_branch_no");
            sbSQL.Append(" ,@is_area_login=@is_area_login");
            sbSQL.Append(" ,@is_vip_manage_by_area=@is_vip_manage_by_area");
            sbSQL.Append(" ,@current_branch_trade_type=@current_branch_trade_type");

            sbSQL.Append(" ,@is_vip_only=@is_vip_only");
            sbSQL.Append(" ,@sale_flag=@sale_flag");
            sbSQL.Append(" ,@sale_id=@sale_id");
            sbSQL.Append(" ,@oper_id=@oper_id");
            sbSQL.Append(" ,@flag=@flag");
            return sbSQL.ToString();
        }

        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // This select runs after the procedure call within the same batch, and both Query and
            // CreateReportSum wrap it in the det CTE.
            return "select * from ##VipMarketingGroupVips";
        }

        protected override string GetSumSqlString()
        {
            // Empty, so CreateReportSum selects only the row count.
            return string.Empty;
        }

        protected override string GetDefaultSort()
        {
            // Used as the ROW_NUMBER ordering when no acceptable sort is given.
            return "card_id";
        }

        /// <summary>
        /// Runs the batch and returns one page of members. The time argument goes to GetParams,
        /// while GetSPParams receives null.
        /// </summary>
        public override List<VipMarketingGroupVipsFetchResponse> Query(int? beginPosition, int? endPosition, string sort, bool asc, Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo, DateTime? time)
        {
            string spSqlStr = GetSPSqlString();
            List<SqlParameter> parms = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlStr))
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);

            GetParams(conditions, time);
            string defaultSort = GetDefaultSort();
            string filter = string.Empty;
            //过滤条件
            if (conditions.ContainsKey("filter"))
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            //检查参数
            if (string.IsNullOrEmpty(sqlStr))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            // order by默认按卡号
            string defaultOrder = defaultSort;
            // The caller's sort is used only if it consists of word characters, whitespace, commas
            // and dots, for example "vip_name, card_no"; anything else falls back to card_id. The
            // direction depends only on whether sort was given, so a rejected sort still appends
            // ASC or DESC to card_id, and an empty sort leaves SQL Server's default ascending
            // order.
            if (!string.IsNullOrEmpty(sort) && Regex.IsMatch(sort, @"^[\w\s,\.]+$")) defaultOrder = sort;
            // The rn bounds are inclusive: beginPosition 11 and endPosition 20 return rows 11 to
            // 20, ten rows. Either bound may be omitted. The filter returned by SafeFilter is
            // appended as an AND clause inside ret, so rows are numbered after filtering.
            string cmdSQL = string.Format(
                "{0}; WITH det AS({1}), ret AS (SELECT ROW_NUMBER() OVER(ORDER BY {2} {3}) AS rn, * FROM det WHERE 1=1 {4} ) SELECT * FROM ret WHERE 1=1  {5} {6}"
               , spSqlStr, sqlStr
               , defaultOrder
               , !string.IsNullOrEmpty(sort) ? (asc ? "ASC" : "DESC") : ""
               , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : ""
               , beginPosition.HasValue ? string.Format(" AND rn >= {0}", beginPosition.Value) : ""
               , endPosition.HasValue ? string.Format(" AND rn <= {0}", endPosition.Value) : "");
            // The parameters go with the whole batch, so the procedure call at its head receives
            // them.
            var data = Repository.Database.SqlQuery<VipMarketingGroupVipsFetchResponse>(cmdSQL, parms.ToArray());
            List<VipMarketingGroupVipsFetchResponse> list = data.ToList();
            return list;
        }
        /// <summary>
        /// Returns the member count for the same conditions and filter, without sorting or paging.
        /// </summary>
        public override ReportSumDTO<VipMarketingGroupVipsFetchResponse> CreateReportSum(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            ReportSumDTO<VipMarketingGroupVipsFetchResponse> result = new ReportSumDTO<VipMarketingGroupVipsFetchResponse>();
            string spSqlStr = GetSPSqlString();
            List<SqlParameter> parms = GetSPParams(conditions, null, currentOperId, currentBranchNo, isAreaLogin, currentAreaNo);
            if (string.IsNullOrEmpty(spSqlStr))
                throw new ArgumentNullException("没有存储过程", Message.ArgNull);
            string sqlStr = GetSqlString(conditions, currentOperId, currentBranchNo, currentBranchTradeType, isAreaLogin, currentAreaNo);
            string sumSqlStr = GetSumSqlString();
            string filter = string.Empty;
            //过滤条件
            if (conditions.ContainsKey("filter"))
                filter = SafeFilter(conditions["filter"].ToObject<string>());
            //检查参数
            if (string.IsNullOrEmpty(sqlStr))
                throw new ArgumentNullException("sql查询语句", Message.ArgNull);

            // With GetSumSqlString empty, this becomes SELECT COUNT(1) AS total FROM det WHERE 1=1
            // plus any filter. A non-empty sum string would be added as extra columns after total.
            string cmdSQL = string.Format("{0}; WITH det AS({1}) SELECT COUNT(1) AS total {2} FROM det WHERE 1=1 {3}"
                , spSqlStr, sqlStr
                , !string.IsNullOrEmpty(sumSqlStr) ? "," + sumSqlStr : ""
                , !string.IsNullOrEmpty(filter) ? string.Format("AND {0}", filter) : "");

            // Uses ADO.NET directly on the repository's connection. SqlDataAdapter.Fill opens the
            // connection if it is closed and closes it again afterwards.
            SqlCommand cmd = new SqlCommand(cmdSQL, Repository.Database.Connection as SqlConnection);
            cmd.Parameters.AddRange(parms.ToArray());
            DataTable dt = new DataTable();
            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            adapter.Fill(dt);
            //有汇总数据
            if (dt != null && dt.Rows.Count > 0)
            {
                //总数
                DataRow dr = dt.Rows[0];
                // Only the first row is read. total is converted with SIConverter.TryInt, the row
                // is handed to SyncPropertyValue for result.row, and that row is then marked level
                // 0.
                result.total = SIConverter.TryInt(dr["total"]);
                base.SyncPropertyValue(result.row, dr);
                result.row.level = 0;
            }
            // time is set once the count has run, whether or not a row came back.
            result.time = DateTime.Now;
            return result;
        }
    }
}
