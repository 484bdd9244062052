/*
 * Supplies the query parts for an over-stock summary report built on BaseGroupReportAppService. It
 * gives fourteen SUM aggregates over quantity and amount columns, groups by branch_no, has an
 * empty explicit order list and uses branch_no as the default sort. GetParams turns each non-blank
 * filter condition into a SqlParameter. Most values are trimmed and given a trailing % for prefix
 * matching. @an_day and @an_qty are always present, defaulting to 30 and 5. Two system settings
 * decide whether class and brand are matched exactly or by prefix. The finished list is handed to
 * FilterExactQueryFields before it is returned.
 */
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public partial class RptOverStockWSAppService : BaseGroupReportAppService<RptOverStockWSDTO>
    {
        /// <summary>
        /// Settings service created once per service instance. GetParams uses it to read
        /// stock_quey_many_sel and brand_one_level_6bit.
        /// </summary>
        private Domain.Admin.Contract.ISysSettingService _sysSetSrv = new Domain.Admin.Implement.SysSettingService();

        /// <summary>
        /// Each aggregate is aliased to its own column name, so summed values come back under the
        /// same names as the RptOverStockWSDTO properties. The fourteen columns here match the
        /// fourteen keys of GetSumDictionary, so a new summed column must be added in both places.
        /// </summary>
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(stock_in) AS stock_in,
SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt,
SUM(dcm_otw_qty) AS dcm_otw_qty,SUM(pi_otw_qty) AS pi_otw_qty,SUM(sum_stock_qty) AS sum_stock_qty,
SUM(total_pi_qty) AS total_pi_qty, SUM(total_pi_time) AS total_pi_time";
        }

        /// <summary>
        /// 防止多层工厂模式调用时的重复
        /// </summary>
        /// <returns></returns>
        protected override Dictionary<string, SumExpression> GetSumDictionary()
        {
            // Keyed by output column name, with each value a SUM expression over that same column.
            Dictionary<string, SumExpression> sumDic = new Dictionary<string, SumExpression>()
            {
                { "stock_qty",new SumExpression("SUM(stock_qty)")},
                { "jcstock_qty",new SumExpression("SUM(jcstock_qty)")},
                { "large_qty",new SumExpression("SUM(large_qty)")},
                { "stock_amt",new SumExpression("SUM(stock_amt)")},
                { "jcstock_amt",new SumExpression("SUM(jcstock_amt)")},
                { "stock_sale",new SumExpression("SUM(stock_sale)")},
                { "stock_in",new SumExpression("SUM(stock_in)")},
                { "stock_base",new SumExpression("SUM(stock_base)")},
                { "nottax_amt",new SumExpression("SUM(nottax_amt)")},
                { "dcm_otw_qty",new SumExpression("SUM(dcm_otw_qty)")},
                { "pi_otw_qty",new SumExpression("SUM(pi_otw_qty)")},
                { "sum_stock_qty",new SumExpression("SUM(sum_stock_qty)")},
                {"total_pi_qty", new SumExpression("SUM(total_pi_qty)")},
                { "total_pi_time", new SumExpression("SUM(total_pi_time)")}
            };
            return sumDic;
        }

        protected override List<string> GetGroupByFields()
        {
            // Rows are grouped by branch only, so the sums above total per branch.
            List<string> groubByFields = new List<string>()
            {
                "branch_no"
            };
            return groubByFields;
        }

        /// <summary>
        /// 按sort排序的字段列表
        /// </summary>
        /// <returns></returns>
        protected override List<string> GetOrderByFields()
        {
            // No explicit order fields are returned; the sort given by GetDefaultSort, branch_no,
            // is the one this service names.
            List<string> orderByFields = new List<string>();
            return orderByFields;
        }

        /// <summary>
        /// 检查供应商编码是否存在
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Runs a parameterised lookup by supplier code and flag. It returns true when at least
            // one row matches and false when none does.
            EvmetorRepository repository = new EvmetorRepository();
            string sqlString = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = repository.Database.SqlQuery<t_bd_supcust_info>(sqlString,
                new SqlParameter("@supcust_no", supcust_no),
                new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (list.Count == 0)
            {
                return false;
            }
            return true;
        }

        /// <param name="conditions">查询条件</param>
        /// <param name="time">更新时间（时分秒ms），如果上送为null则取当前时间</param>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every parameter name that is added must match a placeholder expected by the report's
            // SQL.
            List<SqlParameter> paras = new List<SqlParameter>();
            // A non-blank value goes through Convert.ToInt32, so text that is not a whole number
            // throws FormatException. A missing or blank key falls back to 30.
            if (conditions.ContainsKey("an_day") && !string.IsNullOrEmpty(conditions["an_day"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@an_day", Convert.ToInt32(conditions["an_day"].ToObject<string>())));
            }
            else
            {
                paras.Add(new SqlParameter("@an_day", 30));
            }

            // Same rule as @an_day, with a default of 5 when the key is missing or blank.
            if (conditions.ContainsKey("an_qty") && !string.IsNullOrEmpty(conditions["an_qty"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@an_qty", Convert.ToInt32(conditions["an_qty"].ToObject<string>())));
            }
            else
            {
                paras.Add(new SqlParameter("@an_qty", 5));
            }

            // Prefix match: a branch value of "01" becomes "01%", which covers every branch code
            // starting with 01.
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Only the item name is wrapped on both sides, so "shirt" becomes "%shirt%" and
                // matches the text anywhere in the name.
                paras.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }


            // Read once with a default of "0" and shared by the class and brand checks below.
            string stock_quey_many_sel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            // With the multi-select setting at "1", the trimmed value is passed unchanged.
            // Otherwise a trailing % turns it into a prefix match.
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                //品类支持多选
                if (stock_quey_many_sel == "1")
                {
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            // Brand is matched exactly when either setting is "1" and by prefix only when both are
            // off. brand_one_level_6bit is read only when a brand condition is present.
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //品牌支持多选
                var brand_one_level_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stock_quey_many_sel == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brand_one_level_6bit == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supCustNo = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is cut down to the text between
                // them and matched exactly. For example, "[S001]Acme" has ']' at index 5, so
                // Substring(1, 4) gives "S001". A value like "S00" instead becomes the prefix
                // "S00%".
                if (supCustNo.IndexOf('[') == 0 && supCustNo.Contains('[') && supCustNo.Contains(']'))
                {
                    //供应商唯一性
                    supCustNo = supCustNo.Substring(1, supCustNo.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@supcust_no", supCustNo));
                }
                else
                {
                    //提供模糊匹配
                    paras.Add(new SqlParameter("@supcust_no", supCustNo + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // Numeric bounds are not trimmed and get no %. The parameter is added only when the
            // value converts to a non-null decimal.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                if (conditions["stock_less"].ToObject<decimal?>() != null && conditions["stock_less"].ToObject<decimal?>() != null)
                {
                    paras.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }

            // Same handling as @stock_less, applied to the upper stock bound.
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                if (conditions["stock_more"].ToObject<decimal?>() != null && conditions["stock_more"].ToObject<decimal?>() != null)
                {
                    paras.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            // Year and online year use prefix matching, while season and age are passed exactly.
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            // The condition key and the parameter name differ here, fabric_id going to @fabric_no;
            // pricefea_id below likewise becomes @price_property.
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            // Only the date part of the parsed value is sent, so any time of day is dropped and
            // the range starts at midnight.
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                string paraStr = conditions["build_bdate"].ToString().Trim();
                DateTime beginDate = new DateTime(1900, 1, 1);
                DateTime.TryParse(paraStr, out beginDate);
                paras.Add(new SqlParameter("@build_bdate", beginDate.Date));
            }
            // The parsed end date is moved to 23:59:59 of the same day, so records from the last
            // selected day fall inside the range.
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                string paraStr = conditions["build_edate"].ToString().Trim();
                DateTime endDate = new DateTime(9999, 1, 1);
                DateTime.TryParse(paraStr, out endDate);
                endDate = new DateTime(endDate.Year, endDate.Month, endDate.Day, 23, 59, 59);
                paras.Add(new SqlParameter("@build_edate", endDate));
            }

            // Receives the raw conditions together with the complete parameter list built above,
            // just before the list is returned.
            FilterExactQueryFields(conditions, paras);
            return paras;
        }

        /// <summary>
        /// Default sort on branch_no, the same field the rows are grouped by.
        /// </summary>
        protected override string GetDefaultSort()
        {
            return "branch_no";
        }
    }
}
