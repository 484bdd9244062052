using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Customer-level slow-selling report; it adds last-sale and last-purchase totals and has its
    /// own quantity and day-based filters.
    /// </summary>
    public class RptCustBadSaleAppService : BaseReportAppService<RptCustBadSaleDTO>
    {
        protected override string GetSumSqlString()
        {
            // The alias spelled last_diqyt must match the DTO property of the same name, or the
            // totals row loses that value.
            return @"SUM(stock_qty) AS stock_qty, SUM(stock_inamt) AS stock_inamt,
SUM(sale_qty) AS sale_qty, SUM(sale_amt) AS sale_amt, SUM(profit_amt) AS profit_amt,
SUM(last_saleqty) AS last_saleqty, SUM(last_saleamt) AS last_saleamt, SUM(last_saleprofit) AS last_saleprofit,
SUM(last_pmqty) AS last_pmqty, SUM(last_pmamt) AS last_pmamt, SUM(last_diqyt) AS last_diqyt";

        }
        protected override string GetDefaultSort()
        {
            // Default order is by item only, with no branch grouping.
            return @"item_no";
        }
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> paramList = new List<SqlParameter>();
            DateTime beginDate = new DateTime(1900, 1, 1);
            DateTime endDate = new DateTime(9999, 1, 1);

            if (conditions.ContainsKey("beginDate") && !String.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? _1 = conditions["beginDate"].ToObject<DateTime?>();
                if (_1 != null) beginDate = _1.Value;
            }
            paramList.Add(new SqlParameter("@as_bdate", beginDate));
            if (conditions.ContainsKey("endDate") && !String.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? _2 = conditions["endDate"].ToObject<DateTime?>();
                if (_2 != null)
                {
                    if (DateTime.Compare(_2.Value, System.DateTime.Now.Date) >= 0 && time != null)
                    {
                        endDate = time.Value;
                    }
                    else
                    {
                        endDate = _2.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }
            paramList.Add(new SqlParameter("@as_edate", endDate));

            // ifilter and nfilter are read without a key check, so a request that lacks either one
            // throws before the query runs.
            paramList.Add(new SqlParameter("@as_ifilter", conditions["ifilter"].ToObject<string>().Trim()));
            paramList.Add(new SqlParameter("@as_nfilter", conditions["nfilter"].ToObject<string>().Trim()));
            // With Day given, the cutoff is that many days before now; e.g. Day=30 on 2020-03-31
            // gives "2020-03-01".
            if (conditions.ContainsKey("Day") && !String.IsNullOrEmpty(conditions["Day"].ToObject<string>().Trim()))
            {
                // Day must be a plain integer string; anything else makes int.Parse throw.
                int day = int.Parse(conditions["Day"].ToObject<string>());

                DateTime d = DateTime.Now;
                DateTime dt = d.AddDays(-day);
                // The cutoff is sent as a yyyy-MM-dd string, not as a DateTime, so the time of day
                // is dropped.
                paramList.Add(new SqlParameter("@as_iedate", dt.ToString("yyyy-MM-dd")));
            }
            else
            {
                string ifilter = conditions["ifilter"].ToObject<string>().Trim();
                // With no Day and ifilter "1", the cutoff is tomorrow, so every day up to and
                // including today falls before it.
                if (ifilter == "1")
                {
                    paramList.Add(new SqlParameter("@as_iedate", System.DateTime.Now.AddDays(1).ToString("yyyy-MM-dd")));
                }
            }
            // A missing or blank quantity filter becomes 0.
            if (!conditions.ContainsKey("an_qty") || String.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@an_qty", (object)0));
            }
            else
            {
                paramList.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"])));
            }
            // Item filters here go out under as_-prefixed names, unlike the other report, so the
            // two parameter lists are not interchangeable.
            if (conditions.ContainsKey("branch_no") && !String.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !String.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@as_item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !String.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@as_item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !String.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@as_item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !String.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !String.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !String.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@supcust_no", conditions["supcust_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !String.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !String.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            return paramList;
        }
    }
}
