using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{

    /// <summary>
    /// 表示采购分商品查询应用程序服务类。
    /// </summary>
    public class RptPurchaseItemQueryItemAppService : BasePurchaseReportAppService<RptPurchaseItemQueryItemDTO>
    {

        /// <summary>
        /// 获取用于汇总查询的 SQL 语句。
        /// </summary>
        /// <returns>返回一个 <see cref="String"/> 值，表示汇总查询的 SQL 语句。</returns>
        protected override string GetSumSqlString()
        {
            // Each column is summed under its own name so the total row binds to the same DTO
            // properties as the detail rows; renaming an alias leaves that total empty.
            string sql = @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
                     SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
                     SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
                     SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
                     SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt";

            return sql;
        }

        /// <summary>
        /// 获取用于默认排序的字段名。
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            // The fallback ordering when the caller gives no sort column; it must be a column the
            // report query returns.
            return "item_no";
        }

        /// <summary>
        /// 获取用于查询的参数集合。
        /// </summary>
        /// <param name="conditions">表示 SQL 条件的值。</param>
        /// <param name="time"></param>
        /// <returns>返回一个 <see cref="List{SqlParameter}"/> 值，表示用于查询的参数集合。</returns>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, Nullable<DateTime> time)
        {
            // A condition is added only when its key is present and its trimmed text is not empty,
            // so an absent or blank filter adds no parameter at all.
            List<SqlParameter> values = new List<SqlParameter>();

            // The key is read as a string before the date conversion, so a blank value is skipped
            // here instead of failing the DateTime parse.
            if (conditions.ContainsKey("beginDate") && String.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()) == false)
            {
                Nullable<DateTime> beginDate = conditions["beginDate"].ToObject<Nullable<DateTime>>();
                // A value that converts to no date still yields a parameter, using 1900-01-01 as
                // an open lower bound.
                DateTime beginValue = new DateTime(1900, 1, 1, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    beginValue = beginDate.Value;
                }
                // The begin date is passed as given, so any time of day on it is kept as the lower
                // bound.
                values.Add(new SqlParameter("@beginDate", beginValue));
            }

            if (conditions.ContainsKey("endDate") && String.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()) == false)
            {
                Nullable<DateTime> endDate = conditions["endDate"].ToObject<Nullable<DateTime>>();
                // A value that converts to no date still yields a parameter, using 9999-01-01 as
                // an open upper bound.
                DateTime endValue = new DateTime(9999, 1, 1, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // For today or a later day, the caller's time caps the range at that moment
                    // when it is supplied; without it the end of the chosen day is used.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endValue = time.Value;
                    }
                    else
                    {
                        // Widens a date-only value to the last second of that day, e.g. 2020-03-05
                        // becomes 2020-03-05 23:59:59, so records from that day are included.
                        endValue = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }
                values.Add(new SqlParameter("@endDate", endValue));
            }

            if (conditions.ContainsKey("supcust_no") && String.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()) == false)
            {
                //增加供商条件、普销供应商判断
                string supcust_no = conditions["supcust_no"].ToObject<String>().Trim();

                // A supplier given as "[code]name" is reduced to the text inside the brackets,
                // e.g. "[S001]Acme" becomes "S001"; without a leading '[' the trimmed text is used
                // whole.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {
                    // If ']' comes right after '[', the length is 0 and the code is empty; a ']'
                    // missing after the leading '[' cannot pass the check above.
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    // The supplier code is matched exactly, unlike the prefix filters below that
                    // end with '%'.
                    values.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    values.Add(new SqlParameter("@supcust_no", supcust_no));
                }
            }

            if (conditions.ContainsKey("item_no") && String.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()) == false)
            {
                // The trailing '%' makes this a prefix match, e.g. "1001" matches "1001" and
                // "100123".
                values.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_clsno") && String.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_brand") && String.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_no") && String.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_area") && String.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("order_man") && String.IsNullOrEmpty(conditions["order_man"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<String>().Trim() + "%"));
            }

            if (conditions.ContainsKey("sheet_type") && String.IsNullOrEmpty(conditions["sheet_type"].ToObject<String>().Trim()) == false)
            {
                // Sheet type, season, price feature and age are matched exactly, with no '%'
                // added.
                values.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<String>().Trim()));
            }

            if (conditions.ContainsKey("season_id") && String.IsNullOrEmpty(conditions["season_id"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<String>().Trim()));
            }

            if (conditions.ContainsKey("pricefea_id") && String.IsNullOrEmpty(conditions["pricefea_id"].ToObject<String>().Trim()) == false)
            {
                // The pricefea_id condition is sent under the parameter name @price_property.
                values.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<String>().Trim()));
            }

            if (conditions.ContainsKey("age_id") && String.IsNullOrEmpty(conditions["age_id"].ToObject<String>().Trim()) == false)
            {
                values.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<String>().Trim()));
            }
            return values;
        }


        /// <summary>
        /// 根据条件判断普销或者是供应商
        /// </summary>
        /// <param name="supcust_no">供应商代码</param>
        /// <param name="supcust_flag">1：供应商，2：普销供应商</param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {


            // A separate repository instance is created for each call.
            EvmetorRepository rep = new EvmetorRepository();
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            // Both values are sent as parameters; a null argument becomes an empty string rather
            // than DBNull.
            List<t_bd_supcust_info> list = rep.Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? String.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? String.Empty)).ToList();

            // True when at least one supplier row matches both the code and the flag.
            if (list.Count == 0)
            {
                return false;
            }
            return true;

        }


    }

}
