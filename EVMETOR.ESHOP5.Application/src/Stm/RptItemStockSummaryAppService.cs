/*
 * Builds the SqlParameter list and default sort for the item stock summary report. Each condition
 * adds a parameter only when present and non-blank. Most text fields become trimmed prefix
 * patterns, and item_name becomes a contains pattern. System settings read through _sysSetSrv
 * switch category and brand codes between exact and prefix matching. A supplier code written in
 * brackets is matched exactly. The finished list is passed with the conditions to
 * FilterExactQueryFields before being returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SqlClient;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.PublicComponent;
using System.Net.Http;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// 商品库存汇总表
    /// </summary>
    public partial class RptItemStockSummaryAppService : BaseReportAppService<RptItemStockSummaryDTO>
    {

        /// <summary>
        /// 用于暂时存储需要排序的临时表的默认order by 条件子句（不是sql字符串）
        /// </summary>
        /// <returns></returns>
        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {

            List<SqlParameter> list = new List<SqlParameter>();

            if (conditions.ContainsKey("item_no") && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim()))//商品款号
            {
                list.Add(new SqlParameter("@item_no", conditions["item_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_name") && !string.IsNullOrEmpty(conditions["item_name"].ToObject<string>().Trim()))//商品名称
            {
                // Wildcards on both sides give a substring match, e.g. "coat" becomes "%coat%".
                list.Add(new SqlParameter("@item_name", "%"+conditions["item_name"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_subno") && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim()))//商品货号
            {
                list.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_rem") && !string.IsNullOrEmpty(conditions["item_rem"].ToObject<string>().Trim()))//商品条码
            {
                list.Add(new SqlParameter("@item_rem", conditions["item_rem"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("item_supcust") && !string.IsNullOrEmpty(conditions["item_supcust"].ToObject<string>().Trim()))//商品条码2
            {
                list.Add(new SqlParameter("@item_supcust", conditions["item_supcust"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("branch_clsno") && !string.IsNullOrEmpty(conditions["branch_clsno"].ToObject<string>().Trim()))//分类
            {
                list.Add(new SqlParameter("@branch_clsno", conditions["branch_clsno"].ToObject<string>().Trim()+"%"));
            }

            // Read on every call, even when neither item_clsno nor item_brand is given. Only the
            // value "1" switches those two fields to exact matching.
            string syssetting = _sysSetSrv.GetSystemValByVarId("stock_quey_many_sel", "0");  //判断是否为单选

            if (conditions.ContainsKey("item_clsno") && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim()))//分类
            {
                if (syssetting == "1")
                {
                    list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim()));
                }
                else
                {
                    list.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + "%"));
                }

            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))//品牌代码
            {
                // Read only when a brand is given. stock_quey_many_sel is checked first, so either
                // setting being "1" gives an exact brand code.
                var isOneLevel_6bit = _sysSetSrv.GetSystemValByVarId("brand_one_level_6bit", "0"); //是否一级有6位
                
                if (syssetting == "1")
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else if (isOneLevel_6bit == "1")
                {
                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim()));
                }
                else
                {

                    list.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + "%"));
                }
            }

            //供应链代码
            if (conditions.ContainsKey("supcust_no") && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim()))//供应链代码
            {
                string k = conditions["supcust_no"].ToObject<string>().Trim();
                // A value that starts with '[' and contains ']' keeps only the text between the
                // first '[' and the first ']', as an exact value. For example, "[S001]name"
                // becomes "S001". Any other value becomes a prefix pattern.
                if (k.IndexOf('[') == 0 && k.Contains('[') && k.Contains(']'))
                {
                    k = k.Substring(1, k.IndexOf(']') - 1);
                    list.Add(new SqlParameter("@supcust_no", k));
                }
                else
                {
                    list.Add(new SqlParameter("@supcust_no", k + "%"));
                }

            }
            // Checked without Trim, so a JSON null is skipped here. A present, non-numeric string
            // makes ToObject<decimal?> throw.
            if (conditions.ContainsKey("stock_less") && !string.IsNullOrEmpty(conditions["stock_less"].ToObject<string>()))  //库存小于
            {
                var stcbels=conditions["stock_less"].ToObject<decimal?>();
                if (stcbels != null)
                {
                    list.Add(new SqlParameter("@stock_less", conditions["stock_less"].ToObject<decimal?>().Value));
                }
                 
            }
            // Same handling as stock_less. Both bounds can be given together.
            if (conditions.ContainsKey("stock_more") && !string.IsNullOrEmpty(conditions["stock_more"].ToObject<string>()))  //库存大于
            {
                var stcmore=  conditions["stock_more"].ToObject<decimal?>();
                if (stcmore != null)
	            {
                    list.Add(new SqlParameter("@stock_more", conditions["stock_more"].ToObject<decimal?>().Value));
	            }
                
            }

            if (conditions.ContainsKey("year_no") && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim()))//商品年份
            {
                list.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim()+"%"));
            }

            if (conditions.ContainsKey("season_id") && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim()))//商品季节
            {
                // The season code is passed exactly, with no "%".
                list.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("online_year") && !string.IsNullOrEmpty(conditions["online_year"].ToObject<string>().Trim())) //上市年份
            {
                list.Add(new SqlParameter("@online_year", conditions["online_year"].ToObject<string>().Trim() + "%"));
            }
            // Branch codes use a prefix match, so "01" also matches every branch code that starts
            // with "01".
            if (conditions.ContainsKey("branch_no") && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())) //店铺
            {
                list.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }


            //执行精确查询
            FilterExactQueryFields(conditions, list);

            return list;
        }
    }
}
