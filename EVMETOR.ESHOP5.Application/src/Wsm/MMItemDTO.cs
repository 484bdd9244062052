/*
 * Describes an item offered on an MM sheet, extending BaseItemDTO with price, category, brand,
 * supplier, presale and cost fields, several of them serialized through EvmetorDecimalConverter.
 */
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    public class MMItemDTO : EVMETOR.ESHOP5.Application.Core.BaseItemDTO
    {
        /// <summary>
        /// 进价
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? base_price { get; set; }
        /// <summary>
        /// 价格1
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string main_supcust { get; set; }

        public string product_area { get; set; }
        /// <summary>
        /// presell_qty is backed by _presell_qty, which starts at 0, so a new instance reports 0
        /// rather than null until it is set.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? presell_qty { get { return _presell_qty; } set { _presell_qty = value; } }//预售量

        /// <summary>
        /// 最小包装转换比例
        /// </summary>
        public int? package_ratio { get; set; }
        public short? not_sale_days { get; set; }

        /// <summary>
        /// cost_amt and cost_price are public fields rather than properties, initialized to 0.
        /// Newtonsoft.Json serializes public fields by default, but neither field carries a
        /// converter attribute.
        /// </summary>
        public decimal? cost_amt=0;//成本金额
        public decimal? cost_price = 0;//成本价

        private decimal? _presell_qty=0;
        //不含税金额
        public decimal? untaxed_income { get; set; }
    }
}
