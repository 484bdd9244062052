/*
 * Builds the PLUS-member shopping-rebate detail report. Each row is one savings-list entry whose
 * operation description is the rebate text or the rebate-refund text, with the card, the displayed
 * name and mobile, the flow number, the sale amount from the account list and the rebate amount.
 * The overrides give the base report service its query, its parameter list, the columns to total
 * and the default ordering. GetSqlString and GetParams test the same four conditions with the same
 * key-present-and-non-blank check, so each @ placeholder in the where clause has a matching
 * parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Domain.Vip.Contract;
using EVMETOR.ESHOP5.Domain.Vip.Implement;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员PLUS会员购物返利明细AppService
    /// </summary>
    public class RptVipPlusRebateDetailAppService : Core.BaseReportAppService<RptVipPlusRebateDetailDTO>
    {
        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // A condition adds a parameter only when its key exists and its value is non-blank
            // after trimming. Absent or blank filters add nothing, so an empty dictionary gives an
            // empty list.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtmBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback is used only when conversion gives null, which leaves the lower
                // bound effectively open.
                DateTime parBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (dtmBeginDate != null)
                {
                    parBeginDate = dtmBeginDate.Value;
                }
                parameters.Add(new SqlParameter("@beginDate", parBeginDate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? dtmEndDate = conditions["endDate"].ToObject<DateTime?>();
                // This fallback is used only when the converted end date is null, which leaves the
                // upper bound effectively open.
                DateTime parEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // An end date of today or later, with a time supplied by the caller, is bounded at
                // that time. Any earlier day, or a null time, is bounded at the last second of the
                // given day.
                if (dtmEndDate != null)
                {
                    ///结束日期为当前日期：查询当前时间，结束日期为之前：时间精确到23:59:59
                    if (DateTime.Compare(dtmEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        parEndDate = time.Value;
                    }
                    else
                    {
                        // A date-only value sits at 00:00:00, so adding 23 h, 59 min and 59 s
                        // gives 23:59:59 of the same day, and the <= comparison then takes in that
                        // whole day.
                        parEndDate = dtmEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", parEndDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // The trailing % turns the LIKE in GetSqlString into a prefix match: input " 8800
                // " becomes "8800%", which matches every card id starting with 8800.
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                // The flow number uses the same prefix matching.
                parameters.Add(new SqlParameter("@flow_no", conditions["flow_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// 获取SQL
        /// 功能说明：会员PLUS会员购物返利明细查询
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} receives the extra AND clauses. Both joins are left joins, so a savings entry
            // with no member record or no account-list row still appears, with a null name, mobile
            // or sale_money, and the DTO's nullable decimals accept that.
            const string sql = @" select s.card_id, dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name, dbo.fn_getName_Tel_Show('1',v.mobile) as mobile, s.flow_no, a.sale_amount as sale_money, s.consum_amt as rebate_money
                            from t_rm_vip_savelist s with(nolock)
                            left join t_rm_vip_info v with(nolock) on s.card_id = v.card_id 
                            left join t_rm_vip_acclist a with(nolock) on s.flow_no=a.flow_no
                            where (s.oper_des='PLUS会员购物返利' or s.oper_des='PLUS会员购物返利退款') {0}";
            // Each clause below must be added under exactly the same test as its parameter in
            // GetParams, because a placeholder with no bound parameter makes the statement fail.
            var sqlCondition = new StringBuilder();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" and s.ope_date>=@beginDate ");
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" and s.ope_date<=@endDate ");
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" and s.card_id like @card_id ");
            }
            if (conditions.ContainsKey("flow_no") && !string.IsNullOrEmpty(conditions["flow_no"].ToObject<string>().Trim()))
            {
                sqlCondition.Append(" and s.flow_no like @flow_no ");
            }
            // With no conditions an empty string is inserted, and only the oper_des filter
            // remains.
            return string.Format(sql, sqlCondition.ToString());
        }

        /// <summary>
        /// 获取SQL合计字符串
        /// </summary>
        /// <returns></returns>
        protected override string GetSumSqlString()
        {
            //需要统计(合计)的列
            return "SUM(sale_money) AS sale_money,SUM(rebate_money) AS rebate_money";
        }

        /// <summary>
        /// 获取默认排序语句（format：A desc）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // Both names are aliases of the query's output, so rows are ordered by card and then
            // by flow within each card.
            return "card_id, flow_no";
        }

    }

    /// <summary>
    /// 会员PLUS会员购物返利明细DTO
    /// </summary>
    public class RptVipPlusRebateDetailDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string card_id { get; set; }
        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 流水账号
        /// </summary>
        public string flow_no { get; set; }
        /// <summary>
        /// 小票销售额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 返利金额
        /// </summary>
        public decimal? rebate_money { get; set; }
    }
}
