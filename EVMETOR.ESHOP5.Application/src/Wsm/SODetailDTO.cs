/*
 * Holds the shapes for sales-order detail lines (SODetailDTO), retail-sheet detail lines
 * (SSDetailDTO) and a customer credit and receivable summary (FmRecpayFlowAndCreditDTO). They
 * contain only data and no logic, so no call order applies. Most quantity, price and amount
 * properties on the two detail classes carry EvmetorDecimalConverter, and the two dates carry
 * EvmetorDateTimeYMDConverter. The two detail classes share BaseFSBusinessDetailDTO, and
 * SSDetailDTO repeats a subset of SODetailDTO's fields under the same names.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Detail line of a wholesale sales order; numeric fields use EvmetorDecimalConverter for
    /// JSON, so their wire format is set there, not by Newtonsoft's default.
    /// </summary>
    public class SODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 库存数量
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }


        /// <summary>
        /// vip_price has the same JSON name and converter here as on SSDetailDTO and SOItemDTO, so
        /// the value keeps one wire form across these types.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? vip_price { get; set; }

        /// <summary>
        /// The backing field starts at 0 rather than null, so a new line reports valid_price as 0
        /// until it is set. The setter stores any value, including null, without checks.
        /// </summary>
        private decimal? _valid_price = 0;
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? valid_price
        {
            get {
                return _valid_price;
            }
            set
            {
                _valid_price = value;
            }

        }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; } 
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; } 
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_price { get; set; }
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_amt{ get; set; }
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_amt{ get; set; }
        /// <summary>
        /// stock_type is a free string with no converter and no validation here.
        /// </summary>
        public string stock_type { get; set; }
       
        /// <summary>
        /// not_sale_days is a nullable short, so its values lie between -32768 and 32767.
        /// </summary>
        public short? not_sale_days { get; set; }
        

        /// <summary>
        /// num1 is a bare decimal column. It has the same name and converter on SSDetailDTO.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? num1 { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? total_qty { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_price { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_amt { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_large_qty { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_real_qty { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_send_qty { get; set; }
       public string item_clsno { get; set; }
       public string item_clsname { get; set; }
       public string item_brand { get; set; }
       public string item_brandname { get; set; }
       public string main_supcust { get; set; }

       public string product_area { get; set; }


       /// <summary>
       /// produce_date and valid_date use the YMD converter. SSMasterDTO.valid_date uses
       /// EvmetorDateTimeConverter instead, so a date with the same name can take a different form
       /// in JSON.
       /// </summary>
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
       public DateTime? produce_date { get; set; }

       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
       public DateTime? valid_date { get; set; }

       /// <summary>
       /// base_price, presell_qty, valid_days, package_ratio and untaxed_income carry no
       /// property-level converter, unlike the numeric fields above them.
       /// </summary>
       public decimal? base_price { get; set; }

        /// <summary>
        /// Like _valid_price, this field starts at 0, so presell_qty reads 0 rather than null on a
        /// new line.
        /// </summary>
        private decimal? _presell_qty = 0;
        public decimal? presell_qty
        {
            get {
                return _presell_qty;
            }
            set {
                _presell_qty = value;
            }
        }
       public decimal? valid_days { get; set; }
       public string place_no { get; set; }
       public string place_name { get; set; }
       public int? package_ratio { get; set; }
       public decimal? untaxed_income { get; set; }

    }
    /// <summary>
    /// 零售单详细信息
    /// </summary>
    public class SSDetailDTO : BaseFSBusinessDetailDTO
    {

        /// <summary>
        /// SSDetailDTO leaves out stock_qty, the cost, send-amount, original-quantity and date
        /// fields, and the presell, valid-days and untaxed fields that SODetailDTO has.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? vip_price { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? valid_price { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        public string stock_type { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? num1 { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? total_qty { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_price { get; set; }
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_amt { get; set; }
       public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }


        public decimal? base_price { get; set; }
        public string place_no { get; set; }
        public string place_name { get; set; }
        public int? package_ratio { get; set; }
    }

    /// <summary>
    /// The decimal field names from credit_amt to total_amt are the same as those on SOMasterDTO.
    /// None of this class's fields carries a converter.
    /// </summary>
    public class FmRecpayFlowAndCreditDTO
    {
        public string supcust_no { get; set; }
        public decimal? credit_amt { get; set; }
        public decimal? credit_use_amt { get; set; }
        public decimal? pri_amt { get; set; }
        public decimal? already_amt { get; set; }

        public decimal? should_amt { get; set; }
        public decimal? last_amt { get; set; }
        public decimal? total_amt { get; set; }
        
        /// <summary>
        /// isJMDShop is a plain bool and reads false unless it is set.
        /// </summary>
        public bool isJMDShop { get; set; }
    }
}
