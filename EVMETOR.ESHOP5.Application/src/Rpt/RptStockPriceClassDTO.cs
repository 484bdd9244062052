/*
 * Class-level row that adds the class code and name to the shared price-band fields.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    public class RptStockPriceClassDTO : RptStockPriceItemDTO
    {
        public String item_clsno { get; set; }
        public String item_clsname { get; set; }
    }
}
