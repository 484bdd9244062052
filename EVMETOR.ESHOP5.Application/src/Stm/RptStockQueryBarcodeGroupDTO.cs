using EVMETOR.ESHOP5.Application.Core;
using System.Data.SqlClient;
using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Row shape for the barcode-level stock report, one row per barcode with colour, size, season
    /// and listing-date fields on top of the item fields. Every quantity, price and amount is a
    /// nullable decimal, so a missing value arrives as null rather than zero and totals must allow
    /// for that. The listing date is a string, not a DateTime, so no date parsing happens on
    /// binding and callers compare or format it as text.
    /// </summary>
    public class RptStockQueryBarcodeGroupDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 制单人代码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品助记符
        /// </summary>
        public string item_rem { get; set; }

        /// <summary>
        /// 供应商往来编码
        /// </summary>
        public string item_supcust { get; set; }

        /// <summary>
        /// 商品单位名称
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 分店库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }

        /// <summary>
        /// 进销存库存数量
        /// </summary>
        public decimal? jcstock_qty { get; set; }

        /// <summary>
        /// 大仓库存数量
        /// </summary>
        public decimal? large_qty { get; set; }

        /// <summary>
        /// 批发价格
        /// </summary>
        public decimal? cost_price { get; set; }

        /// <summary>
        /// 分店库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }

        /// <summary>
        /// 进销存库存金额
        /// </summary>
        public decimal? jcstock_amt { get; set; }

        /// <summary>
        /// 销售价
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 分店销售金额
        /// </summary>
        public decimal? stock_sale { get; set; }

        /// <summary>
        /// 进价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 分店进价金额
        /// </summary>
        public decimal? stock_in { get; set; }

        /// <summary>
        /// 标准售价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 分店标准金额
        /// </summary>
        public decimal? stock_base { get; set; }

        /// <summary>
        /// 商品小类
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 商品小类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string item_subname { get; set; }

        /// <summary>
        /// 辅助编码1
        /// </summary>
        public string pro_code1 { get; set; }

        /// <summary>
        /// 辅助编码2
        /// </summary>
        public string pro_code2 { get; set; }

        /// <summary>
        /// 辅助编码3
        /// </summary>
        public string pro_code3 { get; set; }

        /// <summary>
        /// 辅助编码4
        /// </summary>
        public string pro_code4 { get; set; }

        /// <summary>
        /// 辅助编码5
        /// </summary>
        public string pro_code5 { get; set; }

        /// <summary>
        /// 辅助编码6
        /// </summary>
        public string pro_code6 { get; set; }

        /// <summary>
        /// 在途量
        /// </summary>
        public decimal? on_the_way_qty { get; set; }

        /// <summary>
        /// 可用库存数量
        /// </summary>
        public decimal? sum_stock_qty { get; set; }

        /// <summary>
        /// 无税金额
        /// </summary>
        public decimal? nottax_amt { get; set; }

        /// <summary>
        /// 差异金额
        /// </summary>
        public decimal? sale_amt_diff { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; } 
        
        /// <summary>
        /// 色码编码  C20201231041528
        /// </summary>
        public string color_id { get; set; }

        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }

        /// <summary>
        /// 色码名称
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }

        /// <summary>
        /// 年份编码 2021
        /// </summary>
        public string year_no { get; set; }


        /// <summary>
        /// 季节编码 S20210310091806
        /// </summary>
        public string season_no { get; set; }

        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }

        /// <summary>
        /// 上市日期
        /// </summary>
        public string newprod_tiem { get; set; }
    }
}
