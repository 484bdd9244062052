/*
 * Supplies the parts of the purchase-order status report that the base report service combines:
 * the totals column list, the default sort and SQL parameters built from the JSON filter
 * conditions. GetParams adds a parameter only when its condition key is present and non-blank
 * after trimming, so any SQL that names these parameters must add its clauses under the same
 * conditions. Text filters become prefix LIKE patterns by appending "%", and the order status
 * filter gets no wildcard. A caller-supplied time can replace the end-of-day cutoff when the end
 * date is today or later.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// 采购订单状态跟查应用服务
    /// </summary>
    public partial class PurOrderStatusAppService : BasePurchaseReportAppService<PurOrderStatusDTO>
    {
        /// <summary>
        /// Each alias repeats its column name, so the totals line up with the numeric
        /// PurOrderStatusDTO properties of the same name; complete_rate is not totalled here.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @" SUM(real_qty) AS real_qty ,SUM(order_amt) AS order_amt,SUM(order_qty) AS order_qty,SUM(real_amt) AS real_amt,
                      SUM(unreal_qty) AS unreal_qty,SUM(unreal_amt) AS unreal_amt,SUM(send_qty) AS send_qty,SUM(in_send_qty) AS in_send_qty,
                      SUM(unsend_qty) AS unsend_qty

                    ";
        }
        protected override string GetDefaultSort()
        {
            return "sheet_no asc";
        }
        /// <summary>
        /// The time argument matters only for endDate, where it can shorten the upper bound; every
        /// other parameter depends only on conditions.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
             List<SqlParameter> paraValues = new List<SqlParameter>();
             // beginDate is passed as given, time of day included; the 1900-01-01 default is used
             // only when the value converts to a null date.
             if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
             {
                 var beginDate = conditions["beginDate"].ToObject<DateTime?>();
                 DateTime fromDateTime = new DateTime(1900, 1, 1, 0, 0, 0);
                 if (beginDate != null)
                 {
                     fromDateTime = beginDate.Value;
                 }
                 paraValues.Add(new SqlParameter("@beginDate", fromDateTime));
             }
             if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
             {
                 var endDate = conditions["endDate"].ToObject<DateTime?>();
                 DateTime toDateTime = new DateTime(9999, 1, 1, 0, 0, 0);
                 if (endDate != null)
                 {
                     // When endDate is today or a later day and time has a value, the bound
                     // becomes that time: an endDate of today with time = now gives @endDate =
                     // now. An earlier day D, or no time, gives D 23:59:59.
                     if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                     {
                         toDateTime = time.Value;
                     }
                     else
                     {
                         DateTime endDateTime = endDate.Value;
                         // Moves the bound to the last whole second of the chosen day, so records
                         // from later in that day still fall at or before it.
                         toDateTime = endDateTime.AddHours(23).AddMinutes(59).AddSeconds(59);
                     }
                 }
                 paraValues.Add(new SqlParameter("@endDate", toDateTime));
             }
             if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim() + "%"));
             }
             if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
             }
             if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
             }
             // Unlike the code filters, the status value gets no "%", so it is not a prefix
             // pattern.
             if (conditions.ContainsKey("order_Status") && !string.IsNullOrEmpty(conditions["order_Status"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@order_Status", conditions["order_Status"].ToObject<string>().Trim()));
             }
             if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
             }
             if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
             {
                 paraValues.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
             }
             return paraValues;
        }
    }

}
