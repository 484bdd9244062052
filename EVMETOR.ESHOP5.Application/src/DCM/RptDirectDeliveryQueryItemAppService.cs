/*
 * Provides the item-level direct-delivery report with its aggregates, its default ordering and its
 * query parameters. GetSumSqlString returns ten SUM expressions: the seven shared by the other
 * direct-delivery reports plus three sale totals. GetDefaultSort orders by item code. GetParams
 * builds SqlParameter objects from the JToken condition dictionary, adding one only for each key
 * that exists and is non-blank. It resolves the date bounds with fallbacks and the optional
 * cut-off time, and sends every code filter as a trimmed prefix ending in %.
 */
using System;
using System.Collections.Generic;
using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配单商品统计报表
    /// </summary>
    public partial class RptDirectDeliveryQueryItemAppService : BaseReportAppService<RptDirectDeliveryQueryItemDTO>
    {        

        /// <summary>
        /// This list has ten aliased sums. It adds sale_total, mosale_total and misale_total ahead
        /// of the seven movement and tax totals, and each alias keeps the name of its column.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return "SUM(sale_total) AS sale_total,SUM(mosale_total) AS mosale_total,SUM(misale_total) AS misale_total,SUM(mo_qty) AS mo_qty,SUM(mo_amt) AS mo_amt,SUM(notax_mo_amt) AS notax_mo_amt,\r\n                     SUM(mi_qty) AS mi_qty,SUM(mi_amt) AS mi_amt,SUM(notax_mi_amt) AS notax_mi_amt,SUM(tax_amt) AS tax_amt";
        }

        /// <summary>
        /// Unlike the store-based reports, this one falls back to ordering by item_no, which
        /// matches the item DTO property of that name.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// The time argument is nullable and only changes the end bound.
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions,DateTime? time)
        {
            var parms = new List<SqlParameter>();
            if (conditions.ContainsKey("beginDate")
                && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank token that converts to null gives the fixed earliest date from the
                // next line.
                DateTime? bdtime = conditions["beginDate"].ToObject<DateTime?>();
                DateTime ibdtime = new DateTime(1900, 1, 1, 0, 0, 0);
                if (bdtime != null)
                {
                    ibdtime = (DateTime)bdtime;
                }
                parms.Add(new SqlParameter("@beginDate", ibdtime));
            }
            if (conditions.ContainsKey("endDate")
                && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                // When this converts to null, the ceiling set on the next line is sent unchanged.
                DateTime? edtime = conditions["endDate"].ToObject<DateTime?>();
                DateTime iedtime = new DateTime(9999, 1, 1, 0, 0, 0);
                if (edtime != null)
                {
                    // Comparing against DateTime.Now.Date means an end date of today counts. For
                    // example, a request ending today with a time supplied is capped at that time,
                    // while a request ending yesterday runs to yesterday's 23:59:59.
                    if (DateTime.Compare((DateTime)edtime, DateTime.Now.Date) >= 0 && time != null)
                    {
                        iedtime = (DateTime)time;
                    }
                    else
                    {
                        iedtime = ((DateTime)edtime).AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                parms.Add(new SqlParameter("@endDate", iedtime));
            }

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("d_branch_no") && !string.IsNullOrEmpty(conditions["d_branch_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@d_branch_no", conditions["d_branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Trim() + "%"));
            }
            // The item code filter is a prefix pattern, so "100" is sent as "100%".
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            // Only the conditions supplied end up in the list, named with an @ prefix.
            return parms;
        }        
    }
}
