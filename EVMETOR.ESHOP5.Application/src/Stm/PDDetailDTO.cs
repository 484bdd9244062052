/*
 * Defines the serialized shape of one detail row: branch, brand, barcode, colour, size, fabric and
 * lining text alongside nullable quantities, prices and amounts, on top of the fields inherited
 * from BaseBusinessDetailDTO. Newtonsoft.Json reads and writes it, and only the two date
 * properties carry a custom converter.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Stm
{
    public class PDDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// EvmetorDateTimeYMDConverter decides the JSON text form of this date. produce_date uses
        /// the same converter, so both dates share one format.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// Numeric fields are nullable, so a value absent from the JSON stays null instead of
        /// becoming zero.
        /// </summary>
        public decimal? qty { get; set; }
        public string branch_name { get; set; }
        public decimal? stock_qty { get; set; }
        public decimal? check_qty { get; set; }
        public decimal? balance_qty { get; set; }
        public decimal? in_price { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? check_amt { get; set; }
        public decimal? in_amount { get; set; }
        public decimal? sale_amount { get; set; }

        public string brand_name { get; set; }
        public string item_barcode { get; set; }

        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        public decimal? sale_price { get; set; }
        public string process_status { get; set; }
        public string stock_type { get; set; }
        public decimal? stock_sale_amt { get; set; }
        public decimal? check_sale_amt { get; set; }
        public string fabric_no { get; set; }
        public string fabric_name { get; set; }
        public string lining_no { get; set; }
        public string lining_name { get; set; }
        public string item_picture { get; set; }   

        public string color_id { get; set; }
        public string color_name { get; set; }
        public string size_id { get; set; }
        public string size_name { get; set; }
        public string memo1 { get; set; }

    }
}
