using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Vip.Contract;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// Purchase summary report. Same date and prefix rules as the detail report, without the
    /// barcode filter.
    /// </summary>
    public class RptVipCanSumAppService : BaseReportAppService<RptVipCanSumDTO>
    {

        IVipSettingService _sysVipSet;
        public RptVipCanSumAppService()
        {
             _sysVipSet = new EVMETOR.ESHOP5.Domain.Vip.Implement.VipSettingService();
        }

        /// <summary>
        /// sale_money and discount_amt must be columns of the base query's result set.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(sale_money) AS sale_money,SUM(discount_amt) AS discount_amt";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? bdate = conditions["beginDate"].ToObject<DateTime?>();
                DateTime begindate = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdate.HasValue)
                {
                    begindate = bdate.Value;
                }

                paras.Add(new SqlParameter("@beginDate", begindate));
            }
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // A non-empty value that cannot convert to a date throws. A null conversion leaves
                // the 9999-01-01 bound.
                DateTime? edate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edate.HasValue)
                {
                    // Today or a future end date is cut off at the supplied time when there is
                    // one. An earlier date is extended to 23:59:59 on that day.
                    if (DateTime.Compare(edate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = edate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                paras.Add(new SqlParameter("@endDate", endDate));
            }

            // Prefix matches. Each parameter is added only when its key has a non-blank value, so
            // the query must reference each one only under the same condition.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("oper_id") && !string.IsNullOrEmpty(conditions["oper_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@oper_id", conditions["oper_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_no") && !string.IsNullOrEmpty(conditions["card_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_no", conditions["card_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_id") && !string.IsNullOrEmpty(conditions["card_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_id", conditions["card_id"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("card_type") && !string.IsNullOrEmpty(conditions["card_type"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@card_type", conditions["card_type"].ToObject<string>().Trim() + "%"));
            }

            return paras;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by card_id only, so ties have no defined order.
            return @"card_id";
        }
    }
}
