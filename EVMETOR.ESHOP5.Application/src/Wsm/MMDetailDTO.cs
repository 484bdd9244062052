/*
 * Carries one detail line of an MM sheet between the application layer and JSON clients, extending
 * BaseBusinessDetailDTO with member, delivery, pricing, quantity, item category, batch date and
 * location fields. Every member is a plain auto-property with no logic, so each value is only what
 * the caller sets. Most nullable decimals are written and read through EvmetorDecimalConverter,
 * and the two dates through EvmetorDateTimeYMDConverter, via Newtonsoft.Json attributes.
 * base_price, valid_days and untaxed_income carry no converter and use Newtonsoft's default
 * decimal handling.
 */
using EVMETOR.ESHOP5.Common;
using System;


namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// Nullable value-type properties default to null rather than zero, so consumers have to tell
    /// an unset amount apart from a zero one.
    /// </summary>
    public class MMDetailDTO : EVMETOR.ESHOP5.Application.Core.BaseBusinessDetailDTO
    {
        /// <summary>
        /// 计划单明细id
        /// </summary>
        public int plan_id { get; set; }

        public string CardId { get; set; }
  
        public string VipName { get; set; }    

        public string VipAddress { get; set; }
    
        /// <summary>
        /// 送货时间段
        /// </summary>
        public EVMETOR.ESHOP5.Entity.DeliveryTime DeliveryTime { get; set; }

        /// <summary>
        /// 送货时间
        /// </summary>
        public string DeliveryTimeName { get; set; }

        /// <summary>
        /// 配送区域Id
        /// </summary>
        public string AreaId { get; set; }

        /// <summary>
        /// 配送区域名称
        /// </summary>
        public string AreaName { get; set; }


        /// <summary>
        /// MMGridColumnCtrl builds its only column with editable set to "1" on the field
        /// valid_price, so this is the price a user can change in that grid.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? valid_price { get; set; }

        /// <summary>
        /// 价格1
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 金额1
        /// </summary>
         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 赠送数量
        /// </summary>
         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 价格2
        /// </summary>
         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_price { get; set; }
        /// <summary>
        /// 金额2
        /// </summary>
         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? cost_amt { get; set; }
        /// <summary>
        /// 赠送金额
        /// </summary>
         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? send_amt { get; set; }
        /// <summary>
        /// 库存状态
        /// </summary>
        public string stock_type { get; set; }
        /// <summary>
        /// 未销售天数
        /// </summary>
        public short? not_sale_days { get; set; }
        /// <summary>
        /// 盈亏数量
        /// </summary>

         [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? num1 { get; set; }

        /// <summary>
        /// 总数量
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? total_qty { get; set; }

        /// <summary>
        /// 原价
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_price { get; set; }
        /// <summary>
        /// 原金额
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_amt { get; set; }
        /// <summary>
        /// 规格量
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_large_qty { get; set; }
        /// <summary>
        /// 规格数量
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_real_qty { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? orgi_send_qty { get; set; }

        /// <summary>
        /// item_clsno/item_clsname and item_brand/item_brandname pair a code with its display name.
        /// Nothing here looks one up from the other, so the caller must fill both halves.
        /// </summary>
        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string main_supcust { get; set; }

        public string product_area { get; set; }

        /// <summary>
        /// The attribute sits before the doc comment, but C# still applies it to produce_date, so
        /// both produce_date and valid_date use the year-month-day converter.
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        /// <summary>
        /// 生产日期
        /// </summary>
        public DateTime? produce_date { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        /// <summary>
        /// 有效期至
        /// </summary>
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 条码
        /// </summary>
        public string item_barcode { get; set; }

        [Newtonsoft.Json.JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? stock_qty { get; set; }


        /// <summary>
        /// 进价
        /// </summary>
        public decimal? base_price { get; set; }

        /// <summary>
        /// 有效期天数
        /// </summary>
        public decimal? valid_days { get; set; }

        /// <summary>
        /// place_no and place_name are independent strings like the other code and name pairs;
        /// setting one does not update the other.
        /// </summary>
        public string place_no { get; set; }

        public string place_name { get; set; }

        /// <summary>
        /// 最小包装转换比例
        /// </summary>
        public int? package_ratio { get; set; }



        //不含税金额
        public decimal? untaxed_income { get; set; }
    }
}
