using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// Query parameters, totals and default sort for the price-change difference report.
    /// </summary>
    public class RptPriceChangeDiffQueryAppService : BaseReportAppService<RptPriceChangeDiffQueryDTO>
    {
        protected override string GetSumSqlString()
        {
            // Each alias matches a DTO property name, so the totals row can fill the same fields
            // as the detail rows.
            return @"SUM(stock_qty) AS stock_qty,SUM(diffprice) AS diffprice,SUM(diffsaleprice) AS diffsaleprice,
                    SUM(diffbaseprice) AS diffbaseprice,SUM(diffvipprice) AS diffvipprice,SUM(diffschemeprice) AS diffschemeprice";
        }

        protected override string GetDefaultSort()
        {
            // Newest records first, taking flow_id as rising over time.
            return "flow_id desc";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            // Open bounds keep both date parameters always present: 1900-01-01 when no start date
            // is given and 9999-01-01 when no end date is given.
            DateTime beginDate = new DateTime(1900, 1, 1, 0, 0, 0);
            DateTime endDate = new DateTime(9999, 1, 1, 0, 0, 0);
            // ToObject<string> on a missing or JSON-null value gives null, and Trim then throws,
            // so a key present with a null value is not allowed.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpDate = conditions["beginDate"].ToObject<DateTime?>();
                if (tmpDate != null)
                {
                    beginDate = tmpDate.Value;
                }
            }
            paras.Add(new SqlParameter("@oper_date_start", beginDate));
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? tmpDate = conditions["endDate"].ToObject<DateTime?>();
                if (tmpDate != null)
                {
                    // An end date before today is pushed to 23:59:59 of that day, for example 2
                    // March becomes 2 March 23:59:59. Today or later is kept as sent, so a
                    // date-only value for today covers only midnight.
                    if (DateTime.Compare(tmpDate.Value, DateTime.Now.Date) < 0){
                        // 将日期转为当天的最后时间23点59分59秒
                        endDate =  tmpDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }else{
                        endDate = tmpDate.Value;
                    }
                }
            }
            paras.Add(new SqlParameter("@oper_date_end", endDate));
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                // A trailing % makes a prefix match, so a class code also matches its sub-classes.
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // @branch_no is a prefix pattern and @branch_no1 is the exact value; the query
                // text can use either one.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                paras.Add(new SqlParameter("@branch_no1", conditions["branch_no"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                // Item number is matched anywhere in the value, not only as a prefix.
                paras.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_no") && !string.IsNullOrEmpty(conditions["sheet_no"].ToObject<string>().Trim()))
            {
                // Dashes are removed before matching, so sheet numbers typed with separators still
                // match the stored form.
                paras.Add(new SqlParameter("@sheet_no", conditions["sheet_no"].ToObject<string>().Replace("-", "").Trim() + "%"));

            }
            return paras;
        }
    }
}
