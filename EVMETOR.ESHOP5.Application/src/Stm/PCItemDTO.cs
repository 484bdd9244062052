/*
 * An item that adds a sale price, an old price and a price difference to BaseItemDTO.
 */
namespace EVMETOR.ESHOP5.Application.Stm
{
    using Core;

    public class PCItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public decimal? old_price { get; set; }
        public decimal? price_diff { get; set; }
    }
}
