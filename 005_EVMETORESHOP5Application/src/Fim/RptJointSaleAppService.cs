using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ISHOP4.DAL;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ISHOP4.BLL;

namespace EVMETOR.ESHOP5.Application.Fim
{
   /// <summary>
   /// Consignment commission report. Only the totals, sort and parameters are defined here, and the
   /// SQL text comes from the base class. Parameter names must match the placeholders in that SQL.
   /// </summary>
   public class RptJointSaleAppService :  BaseReportAppService<RptJointSaleDTO>
    {  

      protected override string GetSumSqlString()
        {
            // The footer sums quantity, sales and commission. sup_ly_rate is a rate and is
            // deliberately not summed.
            return @"SUM(sale_qty) AS sale_qty,SUM(sale_amt) AS sale_amt,SUM(rate_amt) AS rate_amt";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<System.Data.SqlClient.SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var paramsList = new List<System.Data.SqlClient.SqlParameter>();

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                var startDate = conditions["beginDate"].ToObject<DateTime?>();
                var beginDateValue = new DateTime(1900, 1, 1);
                if (startDate.HasValue)
                {
                    beginDateValue = startDate.Value;
                }
                paramsList.Add(new SqlParameter("@beginDate", beginDateValue));
            }

            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                var endDate = conditions["endDate"].ToObject<DateTime?>();
                var endDateValue = new DateTime(9999, 1, 1);
                if (endDate.HasValue)
                {
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDateValue = time.Value;
                    }
                    else
                    {
                        endDateValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                paramsList.Add(new SqlParameter("@endDate", endDateValue));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // branch_no, item_clsno, item_no and sup_no all get a trailing "%" for prefix LIKE
                // matching. sup_sale_way alone is passed as an exact value.
                paramsList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sup_no") && !string.IsNullOrEmpty(conditions["sup_no"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_no", conditions["sup_no"].ToObject<string>().Trim()+"%"));
            }

             if (conditions.ContainsKey("sup_sale_way") && !string.IsNullOrEmpty(conditions["sup_sale_way"].ToObject<string>().Trim()))
            {
                paramsList.Add(new SqlParameter("@sup_sale_way", conditions["sup_sale_way"].ToObject<string>().Trim()));
            }

            return paramsList;
        }
    }
}
