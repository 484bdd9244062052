/*
 * Item line transfer object that adds a nullable sale price and product area, place number and
 * place name to BaseItemDTO.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public  class MDItemDTO : BaseItemDTO
    {
        public decimal? sale_price { get; set; }
        public string product_area { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
    }
}
