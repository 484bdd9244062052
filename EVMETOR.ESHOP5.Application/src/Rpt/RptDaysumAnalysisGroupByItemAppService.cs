/*
 * Builds the SQL parameters and the default sort order for the goods-summary stock report, and the
 * base report service supplies the filter dictionary and the optional current time. Dates are
 * always sent and fall back to a wide range when not given. Each other filter becomes a parameter
 * only when its value is non-blank after trimming. Code filters get a trailing % wildcard, while
 * year, season and the two property codes are matched on their trimmed value.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 报表=》进销存汇总表
    /// 【按批发商品汇总】和【按商品汇总】是同一张报表，查询条件的勾不同。
    ///     【按批发商品汇总】需要 "包含批发商品"是 “勾上”
    ///     【按商品汇总】需要 "包含批发商品"是 “取消勾”
    /// </summary>
    public partial class RptDaysumAnalysisGroupByItemAppService : BaseReportAppService<RptDaysumAnalysisDTO>
    {
        #region 必须重写的抽象函数

        protected override string GetDefaultSort()
        {
            // The trailing space is part of the returned string.
            return "item_no asc ";
        }


        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParams = new List<SqlParameter>();

            // Without a beginDate the range starts at this early date, so nothing is cut off at
            // the low end.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            // Without an endDate the range runs to this far date.
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);

            // A field whose token is JSON null gives a null string from ToObject<string>,
            // and is treated as blank.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>()?.Trim()))
            {
                // A token that passes the blank check but converts to no value leaves the default
                // date in place.
                DateTime? strBeginDate = conditions["beginDate"].ToObject<DateTime?>();
                if (strBeginDate.HasValue)
                {
                    beginDate = strBeginDate.Value;
                }
            }
            sqlParams.Add(new SqlParameter("@beginDate", beginDate));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>()?.Trim()))
            {
                DateTime? strEndDate = conditions["endDate"].ToObject<DateTime?>();

                if (strEndDate.HasValue)
                {
                    //如果是实时当天的数据，要到当前时分秒，否则查询截止日期是店铺营业时间为结尾
                    if (strEndDate.Value.CompareTo(DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        // An end date at midnight becomes 23:59:59 of that same day, so the whole
                        // day is included. Any time of day already on the value is added to as
                        // well.
                        endDate = strEndDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            sqlParams.Add(new SqlParameter("@endDate", endDate));

            //门店型号查询
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>()?.Trim()))
            {
                // A branch code "01" is sent as "01%", so any branch code that begins with it can
                // match.
                sqlParams.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            //商品类型查询
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            //商品货号
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            //供应商号查询
            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim() + "%"));
            }

            //年份
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>()?.Trim()))
            {
                // The year, season and property codes get no wildcard and are passed as the
                // trimmed text only.
                sqlParams.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()));
            }

            //季节
            if (conditions.ContainsKey("season_no") && !string.IsNullOrEmpty(conditions["season_no"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@season_no", conditions["season_no"].ToObject<string>().Trim()));
            }

            //属性1
            if (conditions.ContainsKey("pro_code1") && !string.IsNullOrEmpty(conditions["pro_code1"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@pro_code1", conditions["pro_code1"].ToObject<string>().Trim()));
            }

            //属性2
            if (conditions.ContainsKey("pro_code2") && !string.IsNullOrEmpty(conditions["pro_code2"].ToObject<string>()?.Trim()))
            {
                sqlParams.Add(new SqlParameter("@pro_code2", conditions["pro_code2"].ToObject<string>().Trim()));
            }

            // Only the two date parameters are always in the list. The others appear only when
            // their filter was given.
            return sqlParams;
        }
        #endregion
    }
}
