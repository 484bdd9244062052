/*
 * Supplies the SQL parameters and aggregate column list for a salesman percentage report summed by
 * item class, through the BaseReportAppService hooks. The constructor creates the sales setting
 * service before any query hook can run. GetParams converts the condition dictionary into a date
 * range and prefix filters. GetSumSqlString asks that setting whether profit is included in the
 * SUM list. The `time` argument replaces the end bound when the requested range reaches the
 * current day.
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
    public partial class RptSaleManPercentageClassSumAppService : BaseReportAppService<RptSaleManPercentageClassSumDTO>
    {
        /// <summary>
        /// Sales setting that GetSumSqlString queries each time it builds the column list.
        /// </summary>
        private ISaleSettingService _saleSet;//销售参数

        /// <summary>
        /// Creates the setting service here, so _saleSet is non-null when GetSumSqlString calls it.
        /// </summary>
        public RptSaleManPercentageClassSumAppService()
        {
            _saleSet = new SaleSettingService();
        }

        /// <summary>
        /// Every filter is optional: a key that is missing, or whose trimmed text is empty, adds
        /// nothing. An empty dictionary therefore yields an empty list.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime?time)
        {
            List<SqlParameter> ls = new List<SqlParameter>();

            // 开始时间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // If the non-blank text converts to null, the earliest-date default below is sent
                // instead of skipping the parameter.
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
                    // The bound becomes the caller's `time` only when the chosen day is today or
                    // later and `time` is non-null. Otherwise it is that day plus 23:59:59. For
                    // example, a day two days back at 00:00 ends at 23:59:59 of the same day.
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
                // Trims the text and appends the '%' LIKE wildcard, turning ' 02 ' into '02%'. The
                // salesman, class, brand and item filters follow the same rule.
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
            // When the setting returns 1, SUM(profit_amt) is inserted after dpfm_amt, and any
            // other return value omits it. The remaining aggregates are identical in both
            // branches.
            if (_saleSet.RptSalemanProfit() == 1)
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(profit_amt) AS profit_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty,SUM(break_amt) AS break_amt";
            }
            else
            {
                return "SUM(sale_qty) AS sale_qty,SUM(sale_money) AS sale_money,SUM(dpfm_amt) AS dpfm_amt,SUM(send_qty) AS send_qty,SUM(return_qty) as return_qty,SUM(deduct_qty) as deduct_qty,SUM(break_amt) AS break_amt";
            }
        }
    }

}
