using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Per-item stock report; the SQL conditions come from the shared base, and this class only
    /// supplies parameters, totals and sort.
    /// </summary>
    public class RptStockQueryItemAppService : BaseReportAppService<RptStockQueryItemDTO>
    {
        protected override string GetSumSqlString()
        {
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt)  AS nottax_amt ,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }
        private ISysSettingService sysSetSrv = new SysSettingService();

        /// <summary>
        /// True when a supplier record with this number and flag exists; it creates its own
        /// repository on each call.
        /// </summary>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository miscReposity = new EvmetorRepository();
            string checkSupcust = @"SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var checkSupcustParms = new List<SqlParameter>() { 
                                        new SqlParameter("@supcust_no", supcust_no),
                                        new SqlParameter("@supcust_flag", supcust_flag)
                                    };
            var checkSupcustData = miscReposity.Database.SqlQuery<t_bd_supcust_info>(checkSupcust, checkSupcustParms.ToArray()).ToList();
            if (checkSupcustData.Count == 0)
            {
                return false;
            }
            return true;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> parameters = new List<SqlParameter>();
            if (conditions.ContainsKey("item_no"))
            {
                if (!string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_name"))
            {
                if (!string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
                {
                    // Item name is matched anywhere in the text here, while the class report
                    // matches only a prefix.
                    parameters.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_subno"))
            {
                if (!string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_rem"))
            {
                if (!string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_supcust"))
            {
                if (!string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            //分类
            var parClsM = this._sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno"))
            {
                if (!string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
                {
                    if (parClsM == "1")
                    {
                        // With multi-select the value is passed through unchanged, with its
                        // ';'-separated list intact.
                        parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        parameters.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                    }
                }
            }
            if (conditions.ContainsKey("item_brand"))
            {
                if (!string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
                {
                    var brandOneLevel6Bit = this._sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                    if (parClsM == "1")
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else if (brandOneLevel6Bit == "1")
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        parameters.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                    }
                }
            }
            // Unlike the class report, a missing or blank supplier adds no parameter.
            if (conditions.ContainsKey("supcust_no"))
            {
                if (!string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
                {
                    string strSupcustNo = conditions["supcust_no"].ToObject<string>().Trim();
                    // "[code]rest" gives an exact match on code, e.g. "[S001]Name" gives "S001";
                    // otherwise a prefix match is used.
                    if (strSupcustNo.IndexOf('[') == 0 && strSupcustNo.Contains('[') && strSupcustNo.Contains(']'))
                    {
                        strSupcustNo = strSupcustNo.Substring(1, strSupcustNo.IndexOf(']') - 1);
                        parameters.Add(new SqlParameter("@supcust_no", strSupcustNo));
                    }
                    else
                        parameters.Add(new SqlParameter("@supcust_no", strSupcustNo + "%"));
                }
            }

            if (conditions.ContainsKey("stock_less"))
            {
                // A blank value is skipped; text that does not convert to decimal throws in
                // ToObject instead of being ignored.
                if (!string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
                {
                    var num = conditions["stock_less"].ToObject<decimal?>();
                    if (num.HasValue)
                    {
                        parameters.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                    }
                }
            }
            if (conditions.ContainsKey("stock_more"))
            {
                if (!string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
                {
                    var num = conditions["stock_more"].ToObject<decimal?>();
                    if (num.HasValue)
                    {
                        parameters.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                    }
                }
            }

            if (conditions.ContainsKey("year_no"))
            {
                if (!string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("season_id"))
            {
                if (!string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
                }
            }
            if (conditions.ContainsKey("online_year"))
            {
                if (!string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
                {
                    // A trailing "%" is added here, so the date is a prefix match, unlike the
                    // class report.
                    parameters.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("branch_no"))
            {
                if (!string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
                {
                    parameters.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
                }
            }

            // Runs after all parameters exist so the fields listed as exact can be changed.
            this.FilterExactQueryFields(conditions, parameters);

            return parameters;
        }

        protected override string GetDefaultSort()
        {
            // Item rows are sorted by item number unless the request gives a sort.
            return "item_no";
        }
    }
}
