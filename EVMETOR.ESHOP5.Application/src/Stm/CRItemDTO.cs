/*
 * Item record that extends the base item fields with sale price, product area, brand name,
 * cr_stock_qty and bstock_qty, and nests lists of ColorDTO, SizeDTO and BarcodeDTO so one object
 * carries all of an item's variants.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class CRItemDTO : Core.BaseItemDTO
    {
        /// <summary>
        /// 售价
        /// </summary>
        public decimal? sale_price { get; set; }

        public string product_area { get; set; }

        public string item_brandname { get; set; }

        /// <summary>
        /// 配货差异数
        /// </summary>
         public decimal? cr_stock_qty { get; set; }

        public decimal? bstock_qty { get; set; }

        public System.Collections.Generic.List<ColorDTO> color_group { get; set; }

        public System.Collections.Generic.List<SizeDTO> size_group { get; set; }

        public System.Collections.Generic.List<BarcodeDTO> barcode_group { get; set; }
    }
}
