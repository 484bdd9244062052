using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Infrastructure.Caching;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Salesperson performance report. Only the parameters are built here, and the query text comes
    /// from the base class.
    /// </summary>
    public class RptSaleManPerAnalysisAppservice : BasePhoneReportAppService<RptSaleManPerAnalysisDTO>
    {
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Now is read once here, and the comparison below reads it again.
            DateTime? systemDate = DateTime.Now;

            List<SqlParameter> sqlParams = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate1 = conditions["beginDate"].ToObject<DateTime?>();
                // A null start date falls back to 1900-01-01, which means no lower bound.
                DateTime hBeginDate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (reqDate1 != null)
                {
                    hBeginDate = (DateTime)reqDate1;
                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@beginDate", SqlDbType = SqlDbType.DateTime, Value = hBeginDate });
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate2 = conditions["endDate"].ToObject<DateTime?>();
                DateTime hEndDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (reqDate2 != null)
                {
                    // An end date at or after the current time is clamped to now.
                    if (DateTime.Compare((DateTime)reqDate2, DateTime.Now) >= 0 && systemDate != null)
                    {
                        hEndDate = (DateTime)systemDate;
                    }
                    else
                    {
                        // An end date that is a bare date is widened to 23:59:59 of the same day.
                        // A date with a time of day is used unchanged.
                        if (((DateTime)reqDate2).TimeOfDay.Ticks > 0)
                        {
                            hEndDate = (DateTime)reqDate2;
                        }
                        else
                        {
                            DateTime dt = (DateTime)reqDate2;
                            hEndDate = dt.AddHours(23).AddMinutes(59).AddSeconds(59);
                        }
                    }

                }
                sqlParams.Add(new SqlParameter() { ParameterName = "@endDate", SqlDbType = SqlDbType.DateTime, Value = hEndDate });
            }


            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // This is a prefix match. Size 8 caps the pattern at 7 input characters plus "%".
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", SqlDbType = SqlDbType.VarChar, Size = 8, Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("sale_man") && !string.IsNullOrEmpty(conditions["sale_man"].ToObject<string>().Trim()))
            {
                // This is a prefix match. Size 6 caps the pattern at 5 input characters plus "%".
                sqlParams.Add(new SqlParameter() { ParameterName = "@sale_man", SqlDbType = SqlDbType.VarChar, Size = 6, Value = conditions["sale_man"].ToObject<string>().Trim() + "%" });
            }

            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
    public class RptSaleManPerAnalysisDTO : BasePhoneReportDTO
    {

         public string branch_name { get; set; }
         public string sale_name { get; set; }
         public decimal? sale_money { get; set; }
         public decimal? dpfm_amt { get; set; }
         public decimal? rate { get; set; }
    }
}
