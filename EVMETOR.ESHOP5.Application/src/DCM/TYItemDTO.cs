/*
 * Extends the base item DTO with a sale price and a product area.
 */
using EVMETOR.ESHOP5.Application.Core;
using System.Web;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class TYItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }
    }
}
