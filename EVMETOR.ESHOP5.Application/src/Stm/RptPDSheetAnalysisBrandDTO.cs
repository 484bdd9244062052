using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// Stocktake results per branch and brand; the amount columns reach the grid only through the
    /// price-rights column control.
    /// </summary>
    public class RptPDSheetAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 盘点数量
        /// </summary>
        public decimal? check_qty { get; set; }
        /// <summary>
        /// 盘点金额（成本价）
        /// </summary>
        public decimal? check_amt { get; set; }
        /// <summary>
        /// 盘点金额（成本价-不含税）
        /// </summary>
        public decimal? check_notax_amt { set; get; }
        /// <summary>
        /// 盘点金额（售价）
        /// </summary>
        public decimal? check_sale_amt { get; set; }
        /// <summary>
        /// 盘点盈亏额（成本价）
        /// </summary>
        public decimal? plus_amt { get; set; }
        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 盈亏数量
        /// </summary>
        public decimal? balance_qty { get; set; }
        /// <summary>
        /// 盈亏金额（成本价）
        /// </summary>
        public decimal? balance_amt { get; set; }
        /// <summary>
        /// 盈亏金额（售价）
        /// </summary>
        public decimal? balance_sale_amt { get; set; } 
    }
}
