/*
 * Prepares the query inputs for the overall salesman percentage summary report as a
 * BaseReportAppService subclass. GetParams maps the request's conditions to SqlParameters for a
 * date range and for prefix patterns on branch, salesman, item class, brand and item code.
 * GetSumSqlString returns the aggregate list, adding profit only when the sales setting in
 * _saleSet allows it. The `time` value caps the range end when the requested end day reaches
 * today.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Rtm.Contract;
using EVMETOR.ESHOP5.Domain.Rtm.Implement;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public partial class RptSaleManPercentageSumAppService : BaseReportAppService<RptSaleManPercentageSumDTO>
    {
        /// <summary>
        /// Sales setting queried by GetSumSqlString; a null reference here makes that call throw.
        /// </summary>
        private ISaleSettingService _saleSet;//销售参数

        /// <summary>
        /// Conditions are independent: a filter whose key is missing or whose trimmed text is empty
        /// contributes no parameter. With no filters at all, the returned list is empty.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime?time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();

            // 开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The floor date below is used when the non-blank input still converts to null.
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
                    // An end day on or after today's date, with a non-null `time`, ends the range
                    // at `time` itself. Any other end day is pushed to 23:59:59 of that day. For
                    // example, an end day three days ago at 00:00 becomes 23:59:59 of that day.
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
                // Appends the '%' LIKE wildcard to the trimmed text, so ' S1 ' becomes 'S1%'. The
                // remaining filters are built the same way.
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
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ls.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));

            }
            return ls;
        }


        protected override string GetSumSqlString()
        {
            // A setting of 1 returns eight SUM columns, including profit_amt, and any other value
            // returns seven. The aliases repeat the source column names.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty,SUM(break_amt) as break_amt";
            }
            else
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty,SUM(break_amt) as break_amt";
            }
        }
    }

}
