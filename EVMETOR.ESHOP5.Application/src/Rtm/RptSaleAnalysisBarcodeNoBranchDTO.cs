using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row of the barcode sales report across branches. The values come from the query in
    /// RptSaleAnalysisBarcodeNoBranchAppService.
    /// </summary>
    public class RptSaleAnalysisBarcodeNoBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店分类
        /// </summary>
        public string branch_clsno { get; set; }
        /// <summary>
        /// 门店分类名称
        /// </summary>
        public string branch_clsname { get; set; }
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 原售价金额
        /// </summary>
        public decimal? ori_sale_amt { get; set; }
        /// <summary>
        /// 实售均价
        /// </summary>
        public decimal? real_sale_price { get; set; }
        /// <summary>
        /// 门店售价
        /// </summary>
        public decimal? sale_branch_price { get; set; }
        /// <summary>
        /// 销售库存
        /// </summary>
        public decimal? stock_qty { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? ret_qty { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>
        public decimal? ret_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? giv_qty { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
        public decimal? giv_amt { get; set; }
        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }
        /// <summary>
        /// 汇总数量
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 汇总金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 基本码
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 商品简称
        /// </summary>
        public string item_subname { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 前台分类编号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 组合标志
        /// </summary>
        public string combine_sta { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
        /// <summary>
        /// 税率
        /// </summary>
        public decimal? sale_tax { get; set; }
        /// <summary>
        /// 主供应商编码
        /// </summary>
        public string main_supcust { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        /// 颜色
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        /// 颜色名称
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码名称
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        /// 年份
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        /// 季节名称
        /// </summary>
        public string season_name { get; set; }
        /// <summary>
        /// 上线年
        /// </summary>
        public string newprod_tiem { get; set; }
    }
}
