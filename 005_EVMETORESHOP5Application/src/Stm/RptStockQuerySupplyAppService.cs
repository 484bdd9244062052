using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using System;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Summary columns, query parameters and default sort for the stock-by-supplier report. The SQL
    /// text itself is built elsewhere.
    /// </summary>
    public class RptStockQuerySupplyAppService : BaseReportAppService<RptStockQuerySupplyDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// Returns true when at least one supplier row has both this code and this flag.
        /// </summary>
        private Boolean checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository receiveRepo = new EvmetorRepository();
            string strsql = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> checksupplyno = receiveRepo.Database.SqlQuery<t_bd_supcust_info>(strsql, new SqlParameter("@supcust_no", supcust_no),
                              new SqlParameter("@supcust_flag", supcust_flag)).ToList();
            if (checksupplyno.Count == 0) { return false; }
            else { return true; };
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time = null)
        {
            List<SqlParameter> paras = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            // The same setting as in the season report. In multi-select mode the class and brand
            // values are bound exactly, with no %.
            string multiSel = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (multiSel == "1")
                {
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // With this setting on, the brand is matched exactly instead of by prefix.
                // Multi-select takes priority over it.
                string brandOne = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (multiSel == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brandOne == "1")
                {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else {
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string strsuppyno = conditions["supcust_no"].ToObject<string>().Trim();
                // A code written as "[X]..." is cut down to the text between the first "[" and the
                // first "]" and bound for an exact match. Example: "[S01]Acme" becomes "S01". Any
                // other value is bound as a prefix with %.
                if (strsuppyno.IndexOf('[') == 0 && strsuppyno.Contains('[') && strsuppyno.Contains(']'))
                {
                    strsuppyno = strsuppyno.Substring(1, strsuppyno.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@supcust_no", strsuppyno));
                }
                else {
                    paras.Add(new SqlParameter("@supcust_no", strsuppyno + "%"));
                }
                
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            // The value is converted to decimal by Newtonsoft.Json. A value it cannot convert
            // raises an exception, unlike the TryParse used in the season report.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                var stock_less = conditions["stock_less"].ToObject<decimal?>();
                if (stock_less != null)
                {
                    paras.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                var stock_more = conditions["stock_more"].ToObject<decimal?>();
                if (stock_more != null)
                {
                    paras.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("rm_counter") && !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                // Unlike the season report, rm_counter is bound here under its own name and as a
                // prefix with %.
                paras.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+ "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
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
            FilterExactQueryFields(conditions, paras);
            return paras;
        }

        protected override string GetDefaultSort()
        {
            return "supcust_no";
        }
    }
}
