/*
 * Brand-level row that adds the brand code and name to the shared price-band fields.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockPriceBrandDTO : RptStockPriceItemDTO
    {
        public String item_brand { get; set; }
        public String item_brandname { get; set; }
    }
}
