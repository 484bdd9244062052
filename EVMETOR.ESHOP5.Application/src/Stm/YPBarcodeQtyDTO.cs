/*
 * Declares three plain data classes for barcode and item quantities, each carrying up to three
 * quantity columns, with no logic.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class YPBarcodeQtyDTO : BaseBarcodeQtyDTO
    {
        /// <summary>
        /// Adds a second and third quantity to those inherited from BaseBarcodeQtyDTO.
        /// </summary>
        public Nullable<decimal> qty2 { get; set; }
        public Nullable<decimal> qty3 { get; set; }
    }

    public class YPItemQtyDetHelper
    {
        /// <summary>
        /// Non-nullable, so it reads 0 when unset, while the quantities below default to null.
        /// </summary>
        public decimal flow_id { get; set; }
        public String item_no { get; set; }
        public Nullable<Decimal> c_qty { get; set; }
        public Nullable<Decimal> f_qty { get; set; }
        public Nullable<Decimal> m_qty { get; set; }
    }

    public class YPBarcodeInfoDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name{ get; set; }
        /// <summary>
        /// The same three-quantity layout as YPBarcodeQtyDTO, next to colour and size ids and
        /// names.
        /// </summary>
        public Nullable<Decimal> qty{ get; set; }
        public Nullable<Decimal> qty2 { get; set; }
        public Nullable<Decimal> qty3 { get; set; }
    }
}
