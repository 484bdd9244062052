/*
 * Supplies parameters, a default sort and three SUM columns for a salesman commissions report
 * summed by item, via BaseReportAppService. GetParams reads a date range and prefix filters for
 * branch, salesman, class and brand; it reads no item code. GetSumSqlString has no setting
 * dependency and always returns quantity, money and dpfm_amt sums. The partial DTO adds a
 * branch_no string property.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSalemanCommissionsItemSumAppService : BaseReportAppService<RptSalemanCommissionsItemSumDTO>
    {
        /// <summary>
        /// Returns branch_no for the base report's default ordering; it is the same name as the DTO
        /// property below.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }

        /// <summary>
        /// Adds a parameter only for keys present with non-blank trimmed text, so omitted filters
        /// are absent from the list. Unlike the percentage reports, no item_no parameter is built.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime?time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();

            // 开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                //开始时间默认值最小
                DateTime beginDt = new DateTime(1900, 1, 1, 0, 0, 0);

                if (beginDate != null)
                {
                    beginDt = (DateTime)beginDate;
                }

                ls.Add(new SqlParameter("@beginDate", beginDt));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                //结束时间默认值最大
                DateTime endDt = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate != null)
                {
                    // An end day of today or later, with `time` given, ends at `time`. Otherwise
                    // the range runs to 23:59:59 of that day, e.g. yesterday at 00:00 becomes
                    // yesterday 23:59:59.
                    if (DateTime.Compare((DateTime)endDate, DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDt = (DateTime)time;
                    }
                    else
                    {
                        //格式化成好格式=》最后时间
                        endDt = ((DateTime)endDate).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                ls.Add(new SqlParameter("@endDate", endDt));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Trimmed text plus '%' makes a LIKE prefix pattern, e.g. ' 03 ' becomes '03%'.
                // The salesman, class and brand filters follow the same rule.
                ls.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@sale_man", conditions["sale_man"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));

            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));

            }
            return ls;
        }


        protected override string GetSumSqlString()
        {
            // The fixed list returns the same three sums on every call, each aliased to its column
            // name.
            return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt";
        }
    }

    public partial class RptSalemanCommissionsItemSumDTO : BaseReportDTO
    {
		/// <summary>
		/// A string property on the partial DTO whose name matches the branch_no sort column.
		/// </summary>
		public String branch_no
        {
            get;
            set;   
        }

    }
}
