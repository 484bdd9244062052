/*
 * Extends BaseItemDTO with the item fields a sales order uses: category, brand, main supplier,
 * origin, presell quantity, and price and amount figures. Only base_price, sale_price and
 * presell_qty carry EvmetorDecimalConverter. cost_amt and cost_price are public fields set to 0,
 * not properties. Newtonsoft serializes public fields by default, so they still appear in the
 * JSON.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Wsm.Implement;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class SOItemDTO : BaseItemDTO
    {
       /// <summary>
       /// The attribute above the comment applies to base_price, the next member declared.
       /// </summary>
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
       //商品进价
       public decimal? base_price { get; set; }
       [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
       //商品售价
        public decimal? sale_price { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        public string item_brand { get; set; }
        public string item_brandname { get; set; }
        public string main_supcust { get; set; }
        public string product_area { get; set; }
        /// <summary>
        /// presell_qty starts at 0 instead of null. The converter attribute goes on the property,
        /// not on this backing field.
        /// </summary>
        private decimal? _presell_qty = 0;
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        //商品预提量
        public decimal? presell_qty
        {
            get
            {
                return _presell_qty;
            }
            set
            {
                _presell_qty = value;
            }
        }

        /// <summary>
        /// The members from package_ratio down to send_amt carry no converter.
        /// </summary>
        public int? package_ratio { get; set; }
        public decimal? untaxed_income { get; set; }
        public decimal? vip_price { get; set; }
        public decimal? total_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? orgi_price { get; set; }
        public decimal? orgi_amt { get; set; }
        public decimal? send_amt { get; set; }
        //成本金额
        public decimal? cost_amt = 0;
        //成本价格
        public decimal? cost_price = 0;
    }
}
