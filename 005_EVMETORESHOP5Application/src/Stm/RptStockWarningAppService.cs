using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Infrastructure.Repositories;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Ungrouped stock warning list; only stock_qty and pur_qty are totalled.
    /// </summary>
    public class RptStockWarningAppService : BaseReportAppService<RptStockWarningDTO>
    {
        protected override string GetSumSqlString()
        {
            // Aliases must match the DTO properties stock_qty and pur_qty.
            return "SUM(stock_qty) AS stock_qty,SUM(pur_qty) AS pur_qty";
        }

        protected override string GetDefaultSort()
        {
            return "item_no";
        }

        /// <summary>
        /// Same rule as the stock query: absent or blank filters add no parameter, and a JSON null
        /// value would throw on Trim().
        /// </summary>
        protected override List<SqlParameter> GetParams(Dictionary<string, JToken> conditions, DateTime? time)
        {
            //条件
            List<SqlParameter> parms = new List<SqlParameter>();

            if (conditions.ContainsKey("branch_no")
                 && !string.IsNullOrEmpty(conditions["branch_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@branch_no", conditions["branch_no"].ToObject<string>().Trim() + "%"));
            }

            if (conditions.ContainsKey("item_no")
                 && !string.IsNullOrEmpty(conditions["item_no"].ToObject<string>().Trim())
                )
            {
                // Unlike the stock query, item_no here matches anywhere in the code, not only as a
                // prefix.
                parms.Add(new SqlParameter("@item_no", "%" + conditions["item_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_clsno")
                 && !string.IsNullOrEmpty(conditions["item_clsno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_clsno", conditions["item_clsno"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("supcust_no")
                 && !string.IsNullOrEmpty(conditions["supcust_no"].ToObject<string>().Trim())
                )
            {
                // The supcust_no condition is bound as @main_supcust, a prefix match on the main
                // supplier, with no "[code]" handling.
                parms.Add(new SqlParameter("@main_supcust", conditions["supcust_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("item_brand") && !string.IsNullOrEmpty(conditions["item_brand"].ToObject<string>().Trim()))
            {
                // Always a prefix match; the multi-select and brand-level settings used by the
                // stock query are not read here.
                parms.Add(new SqlParameter("@item_brand", conditions["item_brand"].ToObject<string>().Trim() + '%')); //like查询
            }

            if (conditions.ContainsKey("item_subno")
                 && !string.IsNullOrEmpty(conditions["item_subno"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_subno", conditions["item_subno"].ToObject<string>().Trim() + '%'));
            }


            if (conditions.ContainsKey("item_barcode")
                 && !string.IsNullOrEmpty(conditions["item_barcode"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@item_barcode", conditions["item_barcode"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("color_id")
                 && !string.IsNullOrEmpty(conditions["color_id"].ToObject<string>().Trim())
                )
            {
                // Colour and size are exact matches.
                parms.Add(new SqlParameter("@color_id", conditions["color_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("size_id")
                 && !string.IsNullOrEmpty(conditions["size_id"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@size_id", conditions["size_id"].ToObject<string>().Trim()));
            }

            if (conditions.ContainsKey("year_no")
                 && !string.IsNullOrEmpty(conditions["year_no"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@year_no", conditions["year_no"].ToObject<string>().Trim() + '%'));
            }

            if (conditions.ContainsKey("season_id")
                 && !string.IsNullOrEmpty(conditions["season_id"].ToObject<string>().Trim())
                )
            {
                parms.Add(new SqlParameter("@season_id", conditions["season_id"].ToObject<string>().Trim()));
            }

            return parms;
        }
    }

    public class RptStockWarningDTO : BaseReportDTO
    {
        /// <summary>
        /// 部门|门店编码
        /// </summary>
        public string branch_no { get; set; }


        /// <summary>
        /// 部门|门店名称
        /// </summary>
        public string branch_name { get; set; }


        /// <summary>
        /// 商品类别编码
        /// </summary>
        public string item_clsno { get; set; }


        /// <summary>
        /// 商品类别名称
        /// </summary>
        public string item_clsname { get; set; }


        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }


        /// <summary>
        /// 代码
        /// </summary>
        public string item_subno { get; set; }

        public string item_size { get; set; }


        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }


        /// <summary>
        /// 门店库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }


        /// <summary>
        /// 库存数量上限
        /// </summary>
        public decimal? max_qty { get; set; }


        /// <summary>
        /// 库存数量下限
        /// </summary>
        public decimal? min_qty { get; set; }


        /// <summary>
        /// 库存标志（1 预警商品 2 呆滞商品）
        /// </summary>
        public string stock_flag { get; set; }


        /// <summary>
        /// 进货在途数量
        /// </summary>
        public decimal? pur_qty { get; set; }

        /// <summary>
        /// 根据商品编码查找供应商档案表联系人
        /// </summary>
        public string sup_name { get; set; }

        //自定义分类1
        public string pro_code1 { get; set; }
        //自定义分类2
        public string pro_code2 { get; set; }
        //自定义分类3
        public string pro_code3 { get; set; }
        //自定义分类4
        public string pro_code4 { get; set; }
        //自定义分类5
        public string pro_code5 { get; set; }
        //自定义分类6
        public string pro_code6 { get; set; }

        //条码
        public string item_barcode { get; set; }

        //颜色
        public string color_id { get; set; }

        //尺码
        public string size_id { get; set; }

        //颜色名称
        public string color_name { get; set; }

        //尺码名称
        public string size_name { get; set; }

        //年份
        public string year_no { get; set; }

        //季节代码
        public string season_no { get; set; }

        //季节名称
        public string season_name { get; set; }
    }
}
