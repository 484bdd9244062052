/*
 * A detail row that adds an old price, a stock quantity and a price difference to the base
 * business detail.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Core;

    public class PCDetailDTO : BaseBusinessDetailDTO
    {
        public decimal? old_price { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? price_diff { get; set; }
    }
}
