/*
 * Supplies the report framework with three things: an aggregate column list for the totals row,
 * the default sort, and SQL parameters built from the query conditions posted as JSON. GetParams
 * turns each recognised, non-blank condition into one parameter. Date bounds are adjusted so that
 * a plain end date covers its whole day, and text codes get a trailing % so they can match as
 * prefixes. A condition that is absent or blank produces no parameter at all, so any SQL text that
 * uses it must be added under the same tests.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public partial class RptSSItemQueryAppService : BaseReportAppService<RptSSItemQueryDTO>
    {
        #region 产生SQL语句
        /// <summary>
        /// Totals row: the three quantity and amount columns are summed under their own names, so
        /// the totals carry the same column names as the detail rows.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(send_qty) AS send_qty,SUM(sml_real_qty) AS sml_real_qty,SUM(sml_sub_amt) AS sml_sub_amt";

        }
        /// <summary>
        /// 报表按商品编码排序
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return @"item_no asc";
        }
        #endregion

        #region 查询参数
        /// <summary>
        /// 获取SQL语句的参数
        /// 格式:
        /// var param = new SqlParameter("@CategoryName", CategoryName);
        /// return new List<SqlParameter>(){param};
        /// </summary>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlparams = new List<SqlParameter>();
            // The ?. lets a JSON null count as blank, so a beginDate that is present but null is
            // skipped like a missing one instead of failing on Trim.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                DateTime? begintime = conditions["beginDate"].ToObject<DateTime?>();
                // This lower bound is used only if the value converts to a null DateTime.
                DateTime searchdate = new DateTime(1900, 01, 01, 00, 00, 00);
                if (begintime != null)
                {
                    searchdate = begintime.Value;
                }
                sqlparams.Add(new SqlParameter("@beginDate", searchdate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? endtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime searchdate = new DateTime(9999, 01, 01, 00, 00, 00);
                if (endtime != null)
                {
                    // An end date of today or later is replaced by the supplied time when there is
                    // one, so the range stops at that moment. Any earlier end date is pushed to
                    // 23:59:59 of that day; for example, a date given at midnight then covers the
                    // full day up to its last second.
                    if (System.DateTime.Compare(endtime.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        searchdate = time.Value;
                    }
                    else
                    {
                        searchdate = endtime.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                sqlparams.Add(new SqlParameter("@endDate", searchdate));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // The trimmed code gets a % appended, so a value such as 01 becomes 01% and
                // matches every code starting with 01 in a LIKE comparison.
                sqlparams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>()?.Trim()))
            {
                sqlparams.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlparams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>()?.Trim()))
            {
                sqlparams.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_clsno") && !string.IsNullOrEmpty(conditions["supcust_clsno"].ToObject<string>()?.Trim()))
            {
                sqlparams.Add(new SqlParameter("@supcust_clsno", conditions["supcust_clsno"].ToObject<string>().Trim() + "%"));
            }
            return sqlparams;
        }
        #endregion
    }
}
