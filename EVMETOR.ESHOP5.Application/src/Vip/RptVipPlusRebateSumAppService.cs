/*
 * Builds the PLUS-member shopping-rebate summary report: one row per card, totalling sale amounts
 * and rebate amounts over rebate and rebate-refund savings entries. It uses the same date handling
 * and card-number prefix filter as the detail report, with no flow-number filter. The overrides
 * give the base report service the grouped query, its parameters, the columns to total and the
 * default ordering. The where-clause builder and the parameter builder must keep testing the same
 * conditions so that every placeholder is bound.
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
    /// 会员PLUS会员购物返利统计AppService
    /// </summary>
    public class RptVipPlusRebateSumAppService : Core.BaseReportAppService<RptVipPlusRebateSumDTO>
    {
        /// <summary>
        /// 获取SQL参数
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Only non-blank conditions produce parameters, so an absent date filter leaves that
            // side of the range unbounded instead of defaulting it.
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? dtmBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                // This fallback applies only when the begin date converts to null, which keeps the
                // lower bound open.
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
                DateTime parEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                // Example: with an end date of today and a caller time of 15:30, the bound is
                // 15:30 today. With an end date of yesterday, or with a null time, the bound is
                // 23:59:59 of that day.
                if (dtmEndDate != null)
                {
                    ///结束日期为当前日期：查询当前时间，结束日期为之前：时间精确到23:59:59
                    if (DateTime.Compare(dtmEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        parEndDate = time.Value;
                    }
                    else
                    {
                        parEndDate = dtmEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parameters.Add(new SqlParameter("@endDate", parEndDate));
            }
            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                // This is a prefix match: "12" becomes "12%".
                parameters.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }

        /// <summary>
        /// 获取SQL
        /// 功能说明：会员PLUS会员购物返利统计查询
        /// </summary>
        /// <returns></returns>
        protected override string GetSqlString(Dictionary<string, JToken> conditions, string currentOperId, string currentBranchNo, string currentBranchTradeType, bool isAreaLogin, string currentAreaNo)
        {
            // {0} is filled in before the group by, so the conditions filter individual savings
            // rows before they are summed. Grouping uses the raw name and mobile while the select
            // shows their fn_getName_Tel_Show forms, which is valid because each shown value
            // depends only on grouped columns. A card with no matching account-list rows gets a
            // null sale_money sum.
            const string sql = @" select s.card_id, dbo.fn_getName_Tel_Show('0',v.vip_name) as vip_name, dbo.fn_getName_Tel_Show('1',v.mobile) as mobile, sum(a.sale_amount) as sale_money, sum(s.consum_amt) as rebate_money
                            from t_rm_vip_savelist s with(nolock)
                            left join t_rm_vip_info v with(nolock) on s.card_id = v.card_id 
                            left join t_rm_vip_acclist a with(nolock) on s.flow_no=a.flow_no
                            where (s.oper_des='PLUS会员购物返利' or s.oper_des='PLUS会员购物返利退款') {0}
                            group by s.card_id, v.vip_name, v.mobile";
            // These clauses mirror the tests in GetParams one for one.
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
            // card_id is the grouping key that identifies a summary row, so it is the natural
            // default order.
            return "card_id";
        }

    }

    /// <summary>
    /// 会员PLUS会员购物返利统计DTO
    /// </summary>
    public class RptVipPlusRebateSumDTO : Core.BaseReportDTO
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
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 返利金额
        /// </summary>
        public decimal? rebate_money { get; set; }
    }
}
