/*
 * Holds one barcode batch record as plain settable properties with no checks, so any field,
 * including both nullable dates, may be null.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Core
{
    /// <summary>
    /// 店仓中商品的子码批次(生产日期、有效期)，录入批次商品时按子码选择
    /// </summary>
    public class ItemBarcodeDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public DateTime? produce_date { get; set; }
        public DateTime? valid_date { get; set; }
        public string branch_no { get; set; }
    }
}
