using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    ///  门店商品商品品牌分析-DTO
    /// </summary>
    public class RptSaleAnalysisBrandDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 门店类型
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 门店类型
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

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
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? pre_amt { get; set; }

        /// <summary>
        /// 净销售数量
        /// </summary>
        public decimal? sum_qty { get; set; }

        /// <summary>
        /// 净销售金额
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 不含税金额
        /// </summary>
        public decimal? not_tax_amt { get; set; }
        /// <summary>
        /// 税额
        /// </summary>
        public decimal? tax_amt { get; set; }
    }
}
