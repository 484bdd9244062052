/*
 * Supplies the report base class with summed columns, a default sort and SQL parameters for a
 * breakage summary by item. GetParams turns the request's condition dictionary into parameters. It
 * always produces a begin and an end date, plus optional prefix filters for branch, item, order
 * person and item class.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
namespace EVMETOR.ESHOP5.Application.Stm
{
    #region Implementation of MVC
    /// <summary>
    /// 报损单查询-门店商品查询
    /// </summary>
    public partial class RptBreakageQuerySumAppService : EVMETOR.ESHOP5.Application.Core.BaseReportAppService<RptBreakageQuerySumDTO>
    {
        protected override string GetSumSqlString()
        {
            // Only quantity and amount are totalled, and each total keeps the name of the column
            // it sums.
            return "SUM(real_qty) AS real_qty,SUM(sub_amt) AS sub_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// 后台获取sql语句
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> Params = new List<SqlParameter>();
            // The defaults span year 1900 to year 9999, so a missing, blank or unconvertible date
            // leaves that side of the range open. Both date parameters are always added.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            //从这里取日志流水里面的日期区间
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // The value is read twice: first as a trimmed string to reject blanks, then as a
                // nullable date.
                DateTime? conditionBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (conditionBeginDate != null)
                {
                    beginDate = conditionBeginDate.Value;
                }
            }
            Params.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? conditionEndDate = conditions["endDate"].ToObject<DateTime?>(); ;
                if (conditionEndDate != null)
                {
                    //判断如果用户选择的日期是今天,则需要重新赋值,根据系统服务获取最新日志数据
                    if (DateTime.Compare(conditionEndDate.Value, DateTime.Now.Date) >= 0 && time != null)
                    {
                        // If the end day is today or later and a time is supplied, that time
                        // becomes the upper bound.
                        endDate = time.Value;
                    }
                    else
                    {
                        // An end date at midnight of day D becomes D 23:59:59, covering the whole
                        // day.
                        endDate = conditionEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }

                }
            }
            Params.Add(new SqlParameter("@endDate", endDate));

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A trailing % makes each text filter a prefix pattern, so "01" becomes "01%".
                // Absent or blank filters add no parameter at all.
                Params.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                Params.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            return Params;
        }
    }
    #region DTO of MVC

    #endregion
    #endregion
}
