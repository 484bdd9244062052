using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Implement;
using System.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 库存查询品牌服务(RPT_STOCK_SEL_BRAND_25)
    /// </summary>
    public class RptStockQueryBrandAppService : BaseReportAppService<RptStockQueryBrandDTO>
    {
        /// <summary>
        /// Settings are read per call to GetParams. A change to "stock_quey_many_sel" or
        /// "brand_one_level_6bit" affects the next query.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// 重写获取汇总字段
        /// </summary>
        protected override string GetSumSqlString()
        {
            // Same total columns as the branch report. Each alias must match a property on
            // RptStockQueryBrandDTO so the total row binds.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Same filters as the branch service, built in a different order. Order does not
            // matter because parameters are bound by name.
            var paramList = new List<SqlParameter>();

            // Item number and barcode are prefix matches. "123" also finds "1234".
            if (conditions.ContainsKey("item_no") &&
                  !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_subno") &&
                    !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + "%"));
            }

            // Supplier uses the same bracket rule as the branch report: "[S001]Supplier" gives an
            // exact "S001", while anything else gets a trailing "%".
            string strSupcustNo = conditions["supcust_no"].ToObject<string>().Trim();
            if ((strSupcustNo).IndexOf('[') == 0 && strSupcustNo.Contains('[') && strSupcustNo.Contains(']'))
            {
                // IndexOf(']') - 1 is the length of the text between the brackets.
                strSupcustNo = strSupcustNo.Substring(1, (strSupcustNo).IndexOf(']') - 1);
                paramList.Add(new SqlParameter("@supcust_no", strSupcustNo));
            }
            else
            {
                // A blank supplier becomes "%" and so matches all supplier codes.
                paramList.Add(new SqlParameter("@supcust_no", strSupcustNo + "%"));
            }

            //款号
            if (conditions.ContainsKey("item_rem") &&
                    !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim() + "%"));
            }
            //商品名称
            if (conditions.ContainsKey("item_name") &&
                    !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_name", conditions["item_name"].ToObject<string>().Trim() + "%"));
            }
            //柜台号
            if (conditions.ContainsKey("rm_counter") &&
                    !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
            }
            //供应商编码
            if (conditions.ContainsKey("item_supcust") &&
                    !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim() + "%"));
            }
            //商品年份-产品年份/波段
            if (conditions.ContainsKey("year_no") &&
                    !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + "%"));
            }
            //商品季节-产品季节
            if (conditions.ContainsKey("season_id") &&
                   !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))
            {
                // Season and online year are exact matches.
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            //线上年份
            if (conditions.ContainsKey("online_year") &&
                    !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }
            //分店编码
            if (conditions.ContainsKey("branch_no") &&
                    !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                // Branch and branch class are prefix matches, so a branch class code includes its
                // sub-classes.
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }
            //店铺分类
            if (conditions.ContainsKey("branch_clsno") &&
                    !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            //商品分类
            string strStockQueryManySel = this.sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");
            // Item class is exact when "stock_quey_many_sel" is "1" and a prefix match otherwise.
            if (conditions.ContainsKey("item_clsno") &&
                    !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                if (strStockQueryManySel == "1")
                {
                    paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));

                }
                else
                {
                    paramList.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }

            }
            //品牌
            if (conditions.ContainsKey("item_brand") &&
                    !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Multi-select takes precedence. "brand_one_level_6bit" only matters when
                // multi-select is off, and both make the brand match exact.
                string str1 = this.sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0");
                if (strStockQueryManySel == "1")
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (str1 == "1")
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {
                    paramList.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }

            }

            //只显示小于等于该数量的货品
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))
            {
                //数据库中的类型是decimal
                var number = conditions["stock_less"].ToObject<decimal?>();
                // A value that does not convert to a number leaves the upper limit unset.
                if (number.HasValue)
                {
                    paramList.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
            }

            //只显示大于等于该数量的货品
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))
            {
                //数据库中的类型是decimal
                var number = conditions["stock_more"].ToObject<decimal?>();
                // A value that does not convert to a number leaves the lower limit unset.
                if (number.HasValue)
                {
                    paramList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }

            // Called last so it acts on the full parameter list.
            this.FilterExactQueryFields(conditions, paramList);

            return paramList;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by brand code when the caller gives no sort.
            return "item_brand";
        }
    }
}
