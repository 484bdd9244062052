using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using System.Dynamic;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.Common;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// Sales amount report; the SQL text itself comes from the base class, only parameters, totals
    /// and default sort are set here.
    /// </summary>
    public class RptGoodSalesAmtAppService : BaseReportAppService<RptGoodSalesAmtDTO>
    {
        protected override string GetSumSqlString()
        {
            // avg_rate in the totals row is total profit over total sales, set to 0 when sales sum
            // to zero to avoid dividing by zero.
            return "SUM(sale_qty) AS sale_qty,SUM(stock_qty) AS stock_qty,SUM(sale_amt) AS sale_amt,SUM(avg_costamt) AS avg_costamt,SUM(avg_profitamt) AS avg_profitamt,(case SUM(sale_amt) when 0 then 0 else SUM(avg_profitamt)/SUM(sale_amt) end) AS avg_rate";
        }

        protected override string GetDefaultSort()
        {
            return "sale_amt desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            var parameters = new List<SqlParameter>();

            // Both dates default to a wide range and are always added, since the SQL is given
            // @beginDate and @endDate unconditionally.
            DateTime beginTime = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endTime = new DateTime(9999, 1, 1, 0, 0, 0);

            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                if (beginDate.HasValue)
                {
                    beginTime = beginDate.Value;
                }

            }

            parameters.Add(new SqlParameter("@beginDate", beginTime));


            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                if (endDate.HasValue)
                {
                    // A current or future end date with a cut-off time uses that time; otherwise
                    // the day is closed at 23:59:59.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endTime = time.Value;
                    }
                    else
                    {
                        endTime = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
            }

            parameters.Add(new SqlParameter("@endDate", endTime));



            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // @branch_no_ser is always sent, as the exact trimmed branch without %, or an empty
            // string when the key is absent.
            parameters.Add(new SqlParameter("@branch_no_ser", conditions.ContainsKey("branch_no") ? conditions["branch_no"].ToObject<string>().Trim() : ""));
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@as_item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // season_id is passed without % and so is not a prefix match like the other
                // filters.
                parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }


            return parameters;
        }
    }
    public class RptGoodSalesAmtDTO : BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string branch_no { get; set; }

        public string item_brandname { get; set; }

        public Nullable<decimal> sale_qty { get; set; }

        public Nullable<decimal> sale_amt { get; set; }

        public Nullable<decimal> avg_costamt { get; set; }

        public Nullable<decimal> avg_profitamt { get; set; }

        public Nullable<decimal> avg_rate { get; set; }

        public Nullable<decimal> avg_saleprice { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string p_item_clsno { get; set; }

        public string p_item_clsname { get; set; }

        public Nullable<decimal> stock_qty { get; set; }

        public string item_brand { get; set; }

        public string brand_name { get; set; }
        public string item_size { get; set; }
        public string unit_no { get; set; }
        public string year_no { get; set; }
        public string season_no { get; set; }
        public string season_name { get; set; }
        public string build_date { get; set; }
    }
}
