/*
 * Turns request conditions for the item sales report into SQL parameters. Each parameter is added
 * only when its key is present and not blank: an optional flag, a begin date with an early
 * fallback, an end date, an item class prefix and a contains-style search. The end date is capped
 * at the current time, or extended to the end of the day when it is a bare date. @branch_no is
 * always added. GetDefaultSort returns an empty string.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    public partial class RptSaleQueryByItemAppservice : BasePhoneReportAppService<RptSaleQueryByItemDTO>
    {
        /// <summary>
        /// 获取参数
        /// </summary>
        /// <param name="conditions"></param>
        /// <returns></returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions)
        {
            // Read once at the start. When the requested end is now or later it becomes @endDate,
            // and since it is never null the null test below always holds.
            DateTime? systemDate = DateTime.Now;

            List<SqlParameter> sqlParams = new List<SqlParameter>();
            if (conditions.ContainsKey("flag") && !string.IsNullOrEmpty(conditions["flag"].ToObject<string>().Trim()))
            {
                sqlParams.Add(new SqlParameter() { ParameterName = "@flag", Value = conditions["flag"].ToObject<string>().Trim() ?? "" });
            }

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? reqDate1 = conditions["beginDate"].ToObject<DateTime?>();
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
                // A past bare date at 00:00:00 ends at 23:59:59 that day. A past value with a time
                // part keeps that time. Anything at or after now is cut to systemDate.
                if (reqDate2 != null)
                {
                    if (DateTime.Compare((DateTime)reqDate2, DateTime.Now) >= 0 && systemDate != null)
                    {
                        hEndDate = (DateTime)systemDate;
                    }
                    else
                    {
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
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", SqlDbType = SqlDbType.VarChar, Size = 8, Value = conditions["branch_no"].ToObject<string>().Trim() + "%" });
            }
            else
            {
                // With no branch given, a lone % is sent, so @branch_no is always defined and a
                // LIKE against it accepts any non-null branch code.
                sqlParams.Add(new SqlParameter() { ParameterName = "@branch_no", SqlDbType = SqlDbType.VarChar, Size = 8, Value = "%" });
            }


            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // The class code gets a trailing %, so a class matches itself and every code that
                // begins with it.
                sqlParams.Add(new SqlParameter() { ParameterName = "@item_clsno", SqlDbType = SqlDbType.VarChar, Size = 50, Value = conditions["item_clsno"].ToObject<string>().Trim() + "%" });
            }

            if (conditions.ContainsKey("search") && !string.IsNullOrEmpty(conditions["search"].ToObject<string>().Trim()))
            {
                // The char '%' plus the string gives %text%, which matches the text anywhere. Size
                // 50 leaves 48 characters for the text between the two wildcards.
                sqlParams.Add(new SqlParameter() { ParameterName = "@search", SqlDbType = SqlDbType.VarChar, Size = 50, Value = '%' + conditions["search"].ToObject<string>().Trim() + "%" });
            }
            return sqlParams;
        }

        protected override string GetDefaultSort()
        {
            return string.Empty;
        }
    }
}
