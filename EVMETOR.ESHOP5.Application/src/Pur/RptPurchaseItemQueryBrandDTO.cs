using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Per-brand counterpart of the per-branch row, with the extra new_item_qty count. Property
    /// names must match the SQL aliases the query returns for values to be mapped.
    /// </summary>
    public class RptPurchaseItemQueryBrandDTO:BaseReportDTO
    {
        /// <summary>
        /// 品牌编码
        /// </summary>
        public string item_brand { get; set; }
        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? pi_qty { set; get; }
        /// <summary>
        /// 采购退货量
        /// </summary>
        public decimal? return_qty { set; get; }
        /// <summary>
        /// 送货金额
        /// </summary>
        public decimal? pi_amt { set; get; }
        /// <summary>
        /// 采购退货额
        /// </summary>
        public decimal? return_amt { set; get; }
        /// <summary>
        /// 赠货量
        /// </summary>
        public decimal? give_qty { set; get; }
        /// <summary>
        /// 进货扣点额
        /// </summary>
        public decimal? sub_amt_tax { set; get; }
        /// <summary>
        /// 进货扣点额
        /// </summary>
        public decimal? plus_amt { set; get; }
        /// <summary>
        /// 费用冲抵数量
        /// </summary>
        public decimal? sub_qty { set; get; }
        /// <summary>
        /// 费用冲抵额
        /// </summary>
        public decimal? sub_amt { set; get; }
        /// <summary>
        /// 销售额
        /// </summary>
        public decimal? sale_amt { set; get; }
        /// <summary>
        /// 商品主数
        /// </summary>
        public int? new_item_qty { set; get; }
        /// <summary>
        /// 总销量
        /// </summary>
        public decimal? total_sale_qty { set; get; }
        /// <summary>
        /// 总销售额
        /// </summary>
        public decimal? total_sale_amt { set; get; }
        /// <summary>
        /// 毛利额
        /// </summary>
        public decimal? profit_amt { set; get; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { set; get; }
    }
}
