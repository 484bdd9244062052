using EVMETOR.ESHOP5.Domain.Pur;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Purchase report summed per brand; the base class supplies the query and uses these hooks for
    /// the sum columns, parameters and default sort.
    /// </summary>
    public class RptPurchaseItemQueryBrandAppService : BasePurchaseReportAppService<RptPurchaseItemQueryBrandDTO>
    {
        protected override string GetSumSqlString()
        {
            // Every amount is summed per group before dividing, so profit_rate is a ratio of
            // totals: profit 30 over sales 200 gives 0.15. A group with no sales gets 0 instead of
            // a divide-by-zero error.
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(new_item_qty) AS new_item_qty,SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ParamList = new List<SqlParameter>();
            //开始日期
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<string>().Trim()))
            {
                // A non-blank string that is not a date makes ToObject throw, so bad input fails
                // the whole request.
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();
                // Used only when the text is non-blank but converts to null; it keeps the lower
                // bound open.
                var beginDate1 = new DateTime(1900, 01, 01, 00, 00, 00);
                if (beginDate.HasValue)
                    beginDate1 = beginDate.Value;
                ParamList.Add(new SqlParameter("@beginDate", beginDate1));
            }
            //结束日期
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<string>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                // Used only when the text is non-blank but converts to null; it keeps the upper
                // bound open.
                var endDate1 = new DateTime(9999, 01, 01);
                if (endDate.HasValue)
                {
                    // When the end date is today or later and a time is supplied, that time
                    // becomes the cutoff instead of the end of the day.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                        endDate1 = time.Value;
                    else
                        endDate1 = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                }
                ParamList.Add(new SqlParameter("@endDate", endDate1));
            }
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // The trailing % makes this a prefix match, so "01" also matches branches "011"
                // and "012". The same holds for every other parameter that appends %.
                ParamList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<string>().Trim()))
            {
                // No % is appended, so sheet type has to match exactly; season, price band and age
                // group are exact matches too.
                ParamList.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string tempStr = conditions["supcust_no"].ToObject<string>().Trim();
                // A value such as "[S001]Name" keeps only the text between the brackets, giving
                // "S001". A value without a leading bracket is sent as typed, with no prefix
                // wildcard.
                if (tempStr.IndexOf('[') == 0 && tempStr.Contains('[') && tempStr.Contains(']'))
                {
                    tempStr = tempStr.Substring(1, tempStr.IndexOf(']') - 1);
                    ParamList.Add(new SqlParameter("@supcust_no", tempStr));
                }
                else
                    ParamList.Add(new SqlParameter("@supcust_no", tempStr));
            }
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The pricefea_id key is sent as @price_property, so the query text has to use
                // that name.
                ParamList.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                ParamList.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            return ParamList;
        }
        /// <summary>
        /// 根据供应商编号获取供应商类型，并与输入的供应商类型比对
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Returns true when some supplier row has both this number and this flag. A null
            // argument is compared as an empty string.
            EvmetorRepository rep = new EvmetorRepository();
            string sCheckSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            
            List<t_bd_supcust_info> supplyNoList = rep.Database.SqlQuery<t_bd_supcust_info>(sCheckSql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList();//和供应商编号&供应商类型
              if(supplyNoList.Count==0)
                    return false;
            return true;
        }

        protected override string GetDefaultSort()
        {
            // Used when the request gives no sort column.
            return "item_brand";
        }
    }
}
