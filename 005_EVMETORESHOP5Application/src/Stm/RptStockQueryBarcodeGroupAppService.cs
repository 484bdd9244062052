using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// This class only supplies parameters, the sort and the sum columns for the item, colour and
    /// size stock report; the SQL text itself comes from elsewhere.
    /// </summary>
    public class RptStockQueryBarcodeGroupAppService : BaseReportAppService<RptStockQueryBarcodeGroupDTO>
    {
        ISysSettingService sysSetSrv = new SysSettingService();

        protected override string GetSumSqlString()
        {
            return " SUM(stock_qty) AS stock_qty,SUM(stock_amt) AS stock_amt,SUM(stock_sale) AS stock_sale,SUM(stock_in) AS stock_in,SUM(nottax_amt) AS nottax_amt,SUM(sale_amt_diff) AS sale_amt_diff ";
        }
        /// <summary>
        /// 验证供应商编号是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <param name="supcust_flag"></param>
        /// <returns></returns>
        private bool checkSupplyNo(string supcust_no, string supcust_flag)
        {
            // Looks for a supplier row with the same number and flag; any match returns true.
            EvmetorRepository evmetorRepository = new EvmetorRepository();
            string sqlStr = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            var parameters = new[] {
                 new SqlParameter("@supcust_no", supcust_no),
                 new SqlParameter("@supcust_flag", supcust_flag)
            };
            var model = evmetorRepository.Database.SqlQuery<t_bd_supcust_info>(sqlStr, parameters).ToList();

            if (model.Count == 0)
            {
                return false;
            }
            return true;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            List<SqlParameter> ps = new List<SqlParameter>();
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // Item name is matched anywhere in the name ("%x%"), while the other text filters
                // match only as a prefix.
                ps.Add(new SqlParameter("@item_name", "%" + conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            string stockQueryChgToMany = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // In multi-select mode the raw ';'-separated text is passed unchanged, with no
                // wildcard added.
                if (stockQueryChgToMany == "1")
                {
                    ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    ps.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                string brand_one_level_bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (stockQueryChgToMany == "1")
                {
                    ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (brand_one_level_bit == "1")
                {// 品牌 [xx] -->  xx
                    ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    ps.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                string supcust_no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value starting with "[", such as "[S01] Name", is cut to the text inside the
                // brackets ("S01") and matched exactly. Any other value is used as a prefix.
                if (supcust_no.IndexOf('[') == 0 && supcust_no.Contains('[') && supcust_no.Contains(']'))
                {//供应商 [xx] -->  xx
                    supcust_no = supcust_no.Substring(1, supcust_no.IndexOf(']') - 1);
                    ps.Add(new SqlParameter("@supcust_no", supcust_no));
                }
                else
                {
                    ps.Add(new SqlParameter("@supcust_no", supcust_no + "%"));
                }
            }
          
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }

            // A value that cannot be read as a decimal throws in ToObject instead of being
            // skipped.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                decimal? val = conditions["stock_less"].ToObject<decimal?>();
                if (val.HasValue)
                {
                    ps.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                decimal? val = conditions["stock_more"].ToObject<decimal?>();
                if (val.HasValue)
                {
                    ps.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }
            if (conditions.ContainsKey("item_barcode") && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("color_id") && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("size_id") && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                ps.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                // Unlike the age report, the online year here is a prefix, so "2020" would match
                // any date in that year.
                ps.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }

            FilterExactQueryFields(conditions, ps);
            return ps;
        }

        protected override string GetDefaultSort()
        {
            // Sorts by class, item, colour, size, so every column named here must be in the
            // report's result set.
            return "item_clsno,item_no,color_id,size_id";
        }
    }

}
