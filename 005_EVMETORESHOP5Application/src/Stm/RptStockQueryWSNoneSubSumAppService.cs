using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// This report builds the stock query parameters from the user's filters. It also supplies the
    /// SQL for the totals row and the default sort.
    /// </summary>
    public class RptStockQueryWSNoneSubSumAppService : BaseReportAppService<RptStockQueryWSDTO>
    {
        private ISysSettingService _sysSetSrv = new SysSettingService();
        protected override string GetSumSqlString()
        {
            // Each total keeps its source column name as its alias, so the totals row uses the
            // same field names as the detail rows.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(stock_in) AS stock_in,
SUM(stock_sale) AS stock_sale,SUM(stock_base) AS stock_base,SUM(nottax_amt) AS nottax_amt,
SUM(dcm_otw_qty) AS dcm_otw_qty,SUM(pi_otw_qty) AS pi_otw_qty,SUM(sum_stock_qty) AS sum_stock_qty,
SUM(total_pi_qty) AS total_pi_qty, SUM(total_pi_time) AS total_pi_time";
        }

        /// <summary>
        /// 检测往来单位是否存在
        /// </summary>
        /// <param name="supcust_no"></param>
        /// <returns></returns>
        private Boolean checkSupplyNo(string supcust_no, string supcust_flag)
        {
            EvmetorRepository rep = new EvmetorRepository();
            // The lookup is parameterized. It needs the supplier number and the flag to match on
            // the same row.
            string strSql = "SELECT * FROM dbo.t_bd_supcust_info WHERE supcust_no=@supcust_no AND supcust_flag=@supcust_flag ";
            List<t_bd_supcust_info> list = rep.Database.SqlQuery<t_bd_supcust_info>(strSql, new SqlParameter("@supcust_no", supcust_no), new SqlParameter("@supcust_flag", supcust_flag)).ToList<t_bd_supcust_info>();
            // The result is true when at least one row matches, and false when none does.
            if (list.Count == 0)
            {
                return false;
            }
            return true;
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, Newtonsoft.Json.Linq.JToken> conditions, DateTime? time)
        {
            List<SqlParameter> paras = new List<SqlParameter>();
            //条件::
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Each filter is added only when its key is present and its trimmed value is not
                // empty. A missing or blank filter adds no parameter at all.
                paras.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                // The item name is wrapped in '%' on both sides so it matches anywhere in the
                // name. The other code filters only get a trailing '%' and match by prefix.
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
            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }

            #region 款号分类
            // This setting is read once and decides both the category and the brand matching
            // below. "1" means exact match, and any other value, including the default "0", means
            // prefix match.
            string exactQuery = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (exactQuery == "1")
                {
                    //精确查询
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    //前匹配
                    paras.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }
            }

            //品牌条件
            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                //获取品牌六位精确查询
                var brand6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                // The brand is matched exactly when the exact-query setting is "1" or when
                // brand_one_level_6bit is "1". It is prefix-matched only when both settings are
                // something other than "1".
                if (exactQuery == "1")
                {
                    //款号精确查询: 品牌同时精确查询
                    paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    //款号前匹配查询: 品牌也同款号一样前模糊匹配
                    if (brand6bit == "1")
                    {
                        //品牌六位精确查询
                        paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                    }
                    else
                    {
                        //品牌前模糊匹配查询
                        paras.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                    }
                }
            }
            #endregion

            // [0303675]库存查询往来单位有做精确查询的需求 
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))
            {
                var no = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' is matched exactly, using the text
                // between the first '[' and the first ']'. For example "[S01]" becomes "S01". Any
                // other value gets a trailing '%' and is matched by prefix.
                if (no.IndexOf('[') == 0 && no.Contains('[') && no.Contains(']'))    // [  ]  -->  精确查询  
                {
                    no = no.Substring(1, no.IndexOf(']') - 1);
                    paras.Add(new SqlParameter("@supcust_no", no));
                }
                else
                {
                    paras.Add(new SqlParameter("@supcust_no", no + "%"));
                }
            }
            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Unlike the text filters, this value is not trimmed before the empty check. A value
            // that converts to null adds no parameter.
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
            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season is matched exactly, with no '%' added.
                paras.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            // 上市年月筛选
            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            if (conditions.ContainsKey("fabric_id") && !string.IsNullOrEmpty(conditions["fabric_id"].ToObject<string>().Trim()))
            {
                // The key here is fabric_id but the parameter is named @fabric_no, so the SQL must
                // refer to @fabric_no.
                paras.Add(new SqlParameter("@fabric_no", conditions["fabric_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("pricefea_id") && !string.IsNullOrEmpty(conditions["pricefea_id"].ToObject<string>().Trim()))
            {
                // The key here is pricefea_id but the parameter is named @price_property, so the
                // SQL must refer to @price_property.
                paras.Add(new SqlParameter("@price_property", conditions["pricefea_id"].ToObject<string>().Trim()));
            }
            if (conditions.ContainsKey("age_id") && !string.IsNullOrEmpty(conditions["age_id"].ToObject<string>().Trim()))
            {
                paras.Add(new SqlParameter("@age_id", conditions["age_id"].ToObject<string>().Trim()));
            }
            //建立开始日期//									
            if (conditions.ContainsKey("build_bdate") && !string.IsNullOrEmpty(conditions["build_bdate"].ToObject<string>().Trim()))
            {
                var date = conditions["build_bdate"].ToString().Trim();
                // An unparsable start date falls back to 1900-01-01, which leaves the range open
                // at the bottom. Only the date part is sent, so the range starts at midnight.
                var bdate = new DateTime(1900, 1, 1);
                if (!DateTime.TryParse(date, out bdate))
                {
                    bdate = new DateTime(1900, 1, 1);
                }
                paras.Add(new SqlParameter("@build_bdate", bdate.Date));
            }

            //建立结束日期//									
            if (conditions.ContainsKey("build_edate") && !string.IsNullOrEmpty(conditions["build_edate"].ToObject<string>().Trim()))
            {
                var date = conditions["build_edate"].ToString().Trim();
                var edate = new DateTime(9999, 1, 1);
                if (!DateTime.TryParse(date, out edate))
                {
                    edate = new DateTime(9999, 1, 1);
                }
                // The end date is pushed to 23:59:59 of that day, so records created at any time
                // on the last day still fall inside the range. An unparsable value falls back to
                // 9999-01-01 23:59:59, which leaves the range open at the top.
                edate = new DateTime(edate.Year, edate.Month, edate.Day, 23, 59, 59);
                paras.Add(new SqlParameter("@build_edate", edate));
            }


            // This runs after every parameter above has been added, so it sees the full list.
            FilterExactQueryFields(conditions, paras);
            return paras;
        }

        protected override string GetDefaultSort()
        {
            // When no sort is given, the rows are ordered by branch_no.
            return "branch_no";
        }
    }
}
