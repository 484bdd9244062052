/*
 * Builds the inputs for a daily settlement report broken down by item class. It supplies summed
 * quantity and amount columns, item_clsno as the default sort, and SQL parameters from the request
 * conditions. The DTO defined alongside holds a branch, a class and those two totals. GetParams
 * follows the same date-range rules and prefix filters as the breakage reports.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Stm
{
    #region Implementation of MVC
    /// <summary>
    /// 日结查询-按类别查询
    /// </summary>
    public class RptDailySettlementQueryClsAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptDailySettlementQueryClsDTO>
    {
        protected override string GetSumSqlString()
        {
            // Sums Creal_qty and Csub_amt under their own names, matching the two decimal
            // properties of the DTO below.
            return "SUM(Creal_qty) AS Creal_qty,SUM(Csub_amt) AS Csub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_clsno";
        }

        /// <summary>
        /// 后台获取sql语句
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // The defaults span year 1900 to year 9999, so a missing, blank or unconvertible date
            // leaves that side of the range open. Both date parameters are always added.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //从这里取日志流水里面的日期区间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The string check filters out blanks before the value is converted to a nullable
                // date.
                DateTime? conditionBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (conditionBeginDate != null)
                {
                    beginDate = conditionBeginDate.Value;
                }
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? conditionEndDate = conditions["endDate"].ToObject<DateTime?>(); ;
                if (conditionEndDate != null)
                {
                    //判断如果用户选择的日期是今天,则需要重新赋值,根据系统服务获取最新日志数据
                    if (DateTime.Compare(conditionEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // If the end day is today or later and a time is supplied, the range stops
                        // at that time rather than at the end of the day.
                        endDate = time.Value;
                    }
                    else
                    {
                        // For example, midnight of day D becomes D 23:59:59. A value that already
                        // carries 10:00 would become 09:59:59 of the next day.
                        endDate = conditionEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            Params.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // A trailing % turns each filter into a prefix match, so "01" becomes "01%".
                // Missing filters add no parameter.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return Params;
        }
    }
    #region DTO of MVC

    /// <summary>
    /// 日结查询-按类别
    /// </summary>
    public class RptDailySettlementQueryClsDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// Branch number and name identify which branch each class row belongs to.
        /// </summary>
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// Class number and name identify the item class that the totals are grouped by.
        /// </summary>
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// Creal_qty and Csub_amt carry the two totals and share their names with the aliases in
        /// GetSumSqlString.
        /// </summary>
        public decimal? Creal_qty { get; set; }
        public decimal? Csub_amt { get; set; }
    }
    #endregion
    #endregion
}
