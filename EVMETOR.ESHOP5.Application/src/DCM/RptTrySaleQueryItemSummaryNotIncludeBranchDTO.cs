using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Row of the item sales summary report that is not split by store. The nullable decimals can
    /// come back empty for an item with no rows of that kind, so callers must not assume zero.
    /// item_subno and item_subname sit beside item_no and item_name as separate fields.
    /// </summary>
    public class RptTrySaleQueryItemSummaryNotIncludeBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品编号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }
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
        /// 让利金额
        /// </summary>
        public decimal? dct_amt { get; set; }
        /// <summary>
        /// 数量小计
        /// </summary>
        public decimal? sum_qty { get; set; }
        /// <summary>
        /// 金额小计
        /// </summary>
        public decimal? sum_amt { get; set; }
        /// <summary>
        /// 品号
        /// </summary>
        public string item_subno { get; set; }
        /// <summary>
        /// 品名
        /// </summary>
        public string item_subname { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类别名
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string item_brandname { get; set; }
    }
}
