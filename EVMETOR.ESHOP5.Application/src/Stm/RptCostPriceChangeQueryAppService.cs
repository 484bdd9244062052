/*
 * Supplies the cost-price-change report's totals expression, default ordering and SQL parameters
 * to the base report service, which calls these overrides. GetParams turns the incoming filter
 * dictionary into parameters. The two date bounds are always present. Branch, item, item code,
 * category and sheet filters are added only when their value is non-blank, and each is made into a
 * LIKE pattern.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptCostPriceChangeQueryAppService : Core.BaseReportAppService<RptCostPriceChangeQueryDTO>
    {

        /// <summary>
        /// The totals row adds up only stock quantity and price difference. The aliases are reused
        /// as the result column names, so they must match the DTO properties stock_qty and
        /// diff_price.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(stock_qty) AS stock_qty,SUM(diff_price) AS diff_price";
        }



        /// <summary>
        /// Newest sheets come first, as long as sheet numbers grow with time. This is a descending
        /// string comparison on sheet_no.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "sheet_no desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();//参数
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //开始日期、结束日期
            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A value that converts to null leaves the wide default in place instead of
                // failing.
                DateTime? _beginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (_beginDate != null)
                {
                    beginDate = (DateTime)_beginDate;
                }

            }
            parameters.Add(new SqlParameter("@oper_date_start", beginDate));

            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _endDate = conditions["endDate"].ToObject<DateTime?>();
                if (_endDate != null)
                {
                    // An end date of today or later, when the caller passes a time, is replaced by
                    // that exact time. This stops the range at the moment of the query instead of
                    // at midnight.
                    if (DateTime.Compare((DateTime)_endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = (DateTime)time;
                    }
                    else
                    {
                        // Past end dates are made inclusive of the whole day: a date D becomes D
                        // 23:59:59.
                        endDate = ((DateTime)_endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            parameters.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The same branch prefix is bound under two names, @branch_no and @branch_no1, so
                // the query text can use it in two places. A trailing % makes it a prefix match:
                // "01" becomes "01%".
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                parameters.Add(new SqlParameter("@branch_no1", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Unlike the other filters, the sheet number gets % on both sides, so it matches
                // anywhere in sheet_no.
                parameters.Add(new SqlParameter("@sheet_no", "%" + conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            return parameters;
        }



    }
}
