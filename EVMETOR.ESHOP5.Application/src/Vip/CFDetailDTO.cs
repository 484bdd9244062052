/*
 * Detail-row DTO for CF sheets, built on BaseSheetDetailDTO. It adds item code and name, price,
 * old and new quantities and amounts, comments and a date range. Every new instance starts with
 * isValid set to true.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class CFDetailDTO : BaseSheetDetailDTO
    {
        public CFDetailDTO()
        {
            // Any detail created through this constructor starts valid, so isValid is false only
            // if code sets it explicitly.
            this.isValid = true;
        }
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }
        public Nullable<decimal> sale_price { get; set; }
        public Nullable<decimal> old_qty { get; set; }
        public Nullable<decimal> num2 { get; set; }
        public Nullable<decimal> old_amt { get; set; }
        /// <summary>
        /// num1 is the only value that CFAppService.GetFooterDTO totals. Nulls count as 0 in that
        /// sum.
        /// </summary>
        public Nullable<decimal> num1 { get; set; }
        public string comments { get; set; }
        /// <summary>
        /// begin_date and end_date go through EvmetorDateTimeYMDConverter, not the full date-time
        /// converter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> begin_date { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public Nullable<DateTime> end_date { get; set; }
        public bool isValid { get; set; }
    }
}
