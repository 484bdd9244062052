/*
 * Supplies the daily item profit report's ordering by branch then item, and its parameters. The
 * date bounds are always present; the other filters are optional prefix filters, plus an exact
 * sale-way value.
 */
using EVMETOR.ESHOP5.Application.Core;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public partial class RptDayProfitAnalysisItemAppService : BaseReportAppService<RptDayProfitAnalysisItemDTO>
    {

        protected override string GetDefaultSort()
        {
            return "branch_no,item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> sqlParameters = new List<SqlParameter>();
            // Far-past and far-future defaults keep both date parameters present when no dates are
            // given.
            DateTime dt1 = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime dt2 = new DateTime(9999, 1, 1, 0, 0, 0);
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // The begin date is used as parsed, time part included.
                DateTime? time1 = conditions["beginDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                {
                    dt1 = time1.Value;
                }

            }
            sqlParameters.Add(new SqlParameter("@beginDate", dt1));

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? time1 = conditions["endDate"].ToObject<DateTime?>();
                if (time1.HasValue)
                {
                    //如果是搜索当天的数据，将时间控制为到查询时间
                    if (DateTime.Compare(time1.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        dt2 = time.Value;
                    }
                    else
                    {
                        dt2 = time1.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

            }
            sqlParameters.Add(new SqlParameter("@endDate", dt2));

            // Only non-blank filters become parameters, so the query may reference @branch_no,
            // @item_brand, @item_clsno, @item_no and @supply only when the matching condition was
            // sent.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes each code a prefix pattern under LIKE; for example, branch
                // 01 becomes 01%.
                sqlParameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supply") && !string.IsNullOrEmpty(conditions["supply"].ToObject<string>().Trim()))
            {
                sqlParameters.Add(new SqlParameter("@supply", conditions["supply"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sale_way") && !string.IsNullOrEmpty(conditions["sale_way"].ToObject<string>().Trim()))
            {
                // sale_way gets no wildcard, so it needs an exact value.
                sqlParameters.Add(new SqlParameter("@sale_way", conditions["sale_way"].ToObject<string>().Trim()));
            }
            return sqlParameters;
        }
    }
}
