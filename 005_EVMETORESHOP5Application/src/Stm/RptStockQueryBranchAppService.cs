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
    /// 库存查询分店服务(RPT_STOCK_SEL_BRANCH_26)
    /// 报表服务
    /// </summary>
    public class RptStockQueryBranchAppService : BaseReportAppService<RptStockQueryBranchDTO>
    {
        /// <summary>
        /// Reads system settings at query time. The "stock_quey_many_sel" and
        /// "brand_one_level_6bit" values decide whether the class and brand filters match exactly
        /// or by prefix.
        /// </summary>
        private ISysSettingService sysSetSrv = new SysSettingService();
        /// <summary>
        /// 重写获取汇总字段
        /// </summary>
        protected override string GetSumSqlString()
        {
            // The total row sums only these columns. Any new numeric column on
            // RptStockQueryBranchDTO that should be totalled must be added here with the same
            // alias, or it stays empty in the total. cj_price_rate and cj_amt are not summed.
            return @"SUM(stock_qty) AS stock_qty,SUM(jcstock_qty) AS jcstock_qty,SUM(large_qty) AS large_qty,
                     SUM(stock_amt) AS stock_amt,SUM(jcstock_amt) AS jcstock_amt,SUM(nottax_amt) AS nottax_amt,SUM(stpos_amt) AS stpos_amt,
                     SUM(on_the_way_qty) AS on_the_way_qty,SUM(sum_stock_qty) AS sum_stock_qty";
        }

        /// <summary>
        /// 获取参数
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            // Every parameter name here must match a placeholder in the report SQL. A condition
            // that is absent or blank adds no parameter, so that filter is skipped.
            var paramList = new List<SqlParameter>();

            // Branch code is a prefix match. The trailing "%" makes "01" match "01", "0101",
            // "0102" and so on.
            if (conditions.ContainsKey("branch_no") &&
                    !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("branch_clsno") &&
                    !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim() + "%"));
            }
            // Read once and shared by the class and brand filters below. Any value other than "1",
            // including the default "0", keeps prefix matching.
            string strStockQueryManySel = this.sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");

            //商品分类
            if (conditions.ContainsKey("item_clsno") &&
                    !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))
            {
                // With the multi-select setting on, the value is passed as typed, without "%".
                // Prefix expansion is then off for item class.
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
                // Only read when a brand is given. With either setting equal to "1", the brand is
                // passed exactly; otherwise "AB" becomes "AB%".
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
                // A non-empty string that converts to null adds no parameter. The upper stock
                // limit is inclusive, per the condition's description.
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
                // Lower stock limit, also inclusive. Both limits may be set together to select a
                // quantity range.
                if (number.HasValue)
                {
                    paramList.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
                }
            }


            // Item number, barcode, counter, style, name, item supplier and year all use the same
            // trimmed prefix match.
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

            //供应商编码
            string strSupcustNo = conditions["supcust_no"].ToObject<string>().Trim();
            // A supplier value starting with "[" and containing "]" is taken as a code in brackets
            // and matched exactly. For "[S001]Supplier", IndexOf(']') is 5, so Substring(1, 4)
            // gives "S001".
            if ((strSupcustNo).IndexOf('[') == 0 && strSupcustNo.Contains('[') && strSupcustNo.Contains(']'))
            {
                strSupcustNo = strSupcustNo.Substring(1, (strSupcustNo).IndexOf(']')-1);
                // Exact supplier code, no wildcard.
                paramList.Add(new SqlParameter("@supcust_no", strSupcustNo));
            }
            else
            {
                // Any other supplier value, including an empty one, becomes a prefix match. An
                // empty value gives "%", which matches every supplier code.
                paramList.Add(new SqlParameter("@supcust_no", strSupcustNo + "%"));
            }

            //柜台号
            if (conditions.ContainsKey("rm_counter") &&
                    !string.IsNullOrEmpty(conditions["rm_counter"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@rm_counter", conditions["rm_counter"].ToObject<string>().Trim() + "%"));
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
                // Season and online year are matched exactly, with no "%" added.
                paramList.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }
            //线上年份
            if (conditions.ContainsKey("online_year") &&
                    !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim()))
            {
                paramList.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim()));
            }

            // Runs after all parameters are added so that the shared exact-field handling sees the
            // complete list.
            this.FilterExactQueryFields(conditions, paramList);

            return paramList;
        }

        /// <summary>
        /// 获取默认排序
        /// </summary>
        protected override string GetDefaultSort()
        {
            // Rows are ordered by branch code when the caller gives no sort.
            return "branch_no";
        }
    }
}
