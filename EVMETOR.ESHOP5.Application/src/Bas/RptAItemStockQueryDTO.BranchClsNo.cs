using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One report row. Property names equal the query aliases. large_qty is stock_qty divided by
    /// purchase_spec when that spec is above 1. stock_amt, stock_sale and stock_base are stock_qty
    /// times cost, sale and base price. stock_sale is null when the store prefix has no price row.
    /// </summary>
    public partial class RptAItemStockQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编号
        /// </summary>
        public string branch_clsno { get; set; }
    }
}
