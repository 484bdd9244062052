using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 新品销售监控表
    /// </summary>
    public class RptNewItemSaleSummaryAppService : BaseReportAppService<RptNewItemSaleSummaryDTO>
    {
        protected override string GetSumSqlString()
        {
            // The CASE avoids a divide-by-zero when there are no sales; avg_rate is then 0. For
            // example, 30 profit over 120 sales gives 0.25.
            return "SUM(so_qty) AS so_qty,SUM(so_amt) AS so_amt,SUM(avg_cost_amt) AS avg_cost_amt,SUM(avg_profit_amt) AS avg_profit_amt,(case SUM(so_amt) when 0 then 0 else SUM(avg_profit_amt)/SUM(so_amt) end) as avg_rate";
        }


        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            //开始时间
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // When a bound is missing or unparsable, it falls back to a wide default, so both date
            // parameters are always present.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var time1 = conditions["beginDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                    beginDate = time1.Value;
            }
            parameters.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var time2 = conditions["endDate"].ToObject<DateTime?>();

                if (time2.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one. Otherwise the end is stretched to 23:59:59 of that day, so 5 Mar
                    // becomes 5 Mar 23:59:59.
                    endDate = DateTime.Compare(time2.Value, DateTime.Now.Date) >= 0 && time.HasValue
                         ? time.Value
                         : time2.Value.AddHours(23.0).AddMinutes(59.0).AddSeconds(59.0);
                }
            }
            parameters.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("Day") && !string.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // A non-numeric Day throws here rather than falling back to the default.
                int day = int.Parse(conditions["Day"].ToObject<string>());
                parameters.Add(new SqlParameter("@create_day", day));
            }
            else
            {
                // Without a Day filter, the creation-age window defaults to 30 days.
                parameters.Add(new SqlParameter("@create_day", 30));
            }


            //机构
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            //地区
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            //供应商编码
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            return parameters;
        }
    }
}
