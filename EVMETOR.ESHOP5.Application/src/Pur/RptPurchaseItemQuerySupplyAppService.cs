/*
 * Builds the SQL sum columns and the query parameters for a purchase report grouped by supplier.
 * GetParams turns the caller's filter dictionary into SqlParameter objects, adding one only for
 * each key that is present and not blank, so the parameter list changes with the filters the
 * caller sets. Most text filters get a trailing % for prefix matching, while the date bounds get
 * fallback values and an end-of-day adjustment. A private helper checks whether a supplier number
 * with a given flag exists in the supplier table.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Domain.Bas.Implement;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQuerySupplyAppService : BasePurchaseReportAppService<RptPurchaseItemQuerySupplyDTO>
    {
        protected override string GetSumSqlString()
        {
            // Same aggregates as the per-class report; profit_rate is 0 whenever summed sales are
            // 0, which avoids a division by zero.
            return @"SUM(pi_qty) AS pi_qty, SUM(return_qty) AS return_qty,
SUM(pi_amt) AS pi_amt,SUM(return_amt) AS return_amt,
SUM(give_qty) AS give_qty,SUM(sub_amt_tax) AS sub_amt_tax,
SUM(plus_amt) AS plus_amt,SUM(sub_qty) AS sub_qty,
SUM(sub_amt) AS sub_amt,SUM(sale_amt) AS sale_amt,
SUM(new_item_qty) AS new_item_qty,SUM(total_sale_qty) AS total_sale_qty,
SUM(total_sale_amt) AS total_sale_amt,SUM(profit_amt) AS profit_amt,
CASE WHEN SUM(total_sale_amt) <> 0 THEN SUM(profit_amt) / SUM(total_sale_amt) ELSE 0 END AS profit_rate";
        }
        // 处理参数
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parms = new List<SqlParameter>();

            // A key counts only if its value, read as text and trimmed, is non-empty;
            // whitespace-only values are skipped just like missing keys.
            if (conditions.ContainsKey("beginDate") && !string.IsNullOrEmpty(conditions["beginDate"].ToObject<String>().Trim()))
            {
                DateTime? beginDate = conditions["beginDate"].ToObject<DateTime?>();

                // Used when the value converts to a null date, which leaves the lower bound
                // effectively open.
                DateTime startDate = new DateTime(1900, 01, 01, 0, 0, 0);
                if (beginDate.HasValue)
                {
                    startDate = beginDate.Value;
                }

                parms.Add(new SqlParameter("@beginDate", startDate));
            }

            //结束时间
            if (conditions.ContainsKey("endDate") && !string.IsNullOrEmpty(conditions["endDate"].ToObject<String>().Trim()))
            {
                DateTime? endDate = conditions["endDate"].ToObject<DateTime?>();
                DateTime endDate_temp = new DateTime(9999, 01, 01, 0, 0, 0);
                if (endDate.HasValue)
                {
                    // An end date of today or later is replaced by the supplied time when one is
                    // given, so the range stops at that moment; an earlier end date, or a missing
                    // time, becomes that day at 23:59:59, so a midnight end date covers the whole
                    // day. Today comes from the local clock.
                    if (DateTime.Compare(endDate.Value, DateTime.Now.Date) >= 0 && time.HasValue)
                    {
                        endDate_temp = time.Value;
                    }
                    else
                    {
                        endDate_temp = endDate.Value.AddHours(23).AddMinutes(59).AddSeconds(59);
                    }
                }

                parms.Add(new SqlParameter("@endDate", endDate_temp));
            }

            //机构编号
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<String>().Trim()))
            {
                // The trailing % makes the value a prefix pattern, so branch 01 also matches 0101
                // and 0102; the item, operator, class, brand and area filters below work the same
                // way.
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<String>().Trim() + "%"));
            }

            //商品编码
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<String>().Trim() + "%"));
            }

            //经办人
            if (conditions.ContainsKey("order_man") && !string.IsNullOrEmpty(conditions["order_man"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@order_man", conditions["order_man"].ToObject<String>().Trim() + "%"));
            }

            //单据类型
            if (conditions.ContainsKey("sheet_type") && !string.IsNullOrEmpty(conditions["sheet_type"].ToObject<String>().Trim()))
            {
                // Sheet type, season and year are passed as exact values without a wildcard.
                parms.Add(new SqlParameter("@sheet_type", conditions["sheet_type"].ToObject<String>().Trim()));
            }

            //商品类型（商品分类）
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<String>().Trim() + "%"));
            }

            //品牌
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<String>().Trim() + "%"));
            }

            //供应商
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<String>().Trim()))
            {
                string s = conditions["supcust_no"].ToObject<String>().Trim();
                // A value that starts with '[' and contains ']' is cut to the text between the
                // brackets, so "[S01]name" becomes "S01"; any other value passes through
                // unchanged, and neither form gets a wildcard.
                if (s.IndexOf('[') == 0 && s.Contains('[') && s.Contains(']'))
                {
                    s = s.Substring(1, s.IndexOf(']') - 1);
                    parms.Add(new SqlParameter("@supcust_no", s));
                }
                else
                {
                    parms.Add(new SqlParameter("@supcust_no", s));
                }
            }
            //经营区域
            if (conditions.ContainsKey("branch_area") && !string.IsNullOrEmpty(conditions["branch_area"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@branch_area", conditions["branch_area"].ToObject<String>().Trim() + "%"));
            }
            //季节
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<String>().Trim()));
            }
            //价格带
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<String>().Trim()))
            {
                // The condition key pricefea_id is sent under the parameter name @price_property.
                parms.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<String>().Trim()));
            }
            //年份
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<String>().Trim()))
            {
                parms.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<String>().Trim()));
            }

            return parms;
        }

        /// <summary>
        /// Returns true when at least one supplier row matches both the number and the flag; null
        /// arguments are sent as empty strings, so they match only rows that hold empty values.
        /// </summary>
        private bool checkSupplyNo(String supcust_no, String supcust_flag)
        {
            string sql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> suppliers = new EvmetorRepository().Database.SqlQuery<t_bd_supcust_info>(sql,
                new SqlParameter("@supcust_no", supcust_no ?? string.Empty),
                new SqlParameter("@supcust_flag", supcust_flag ?? string.Empty)).ToList<t_bd_supcust_info>();

            if (suppliers.Count == 0)
            {
                return false;
            }

            return true;
        }

    }
}
