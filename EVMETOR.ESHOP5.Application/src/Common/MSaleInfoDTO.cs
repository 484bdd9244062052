/*
 * Carries an item's stock, sale and average sale quantities. Each is nullable, so a missing figure
 * stays null.
 */
namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 获取库存和销售信息
    /// </summary>
    public class MSaleInfoDTO
    {
        public decimal? stock_qty { get; set; }

        public decimal? sale_qyt { get; set; }

        public decimal? avgsale_qty { get; set; }
    }
}
