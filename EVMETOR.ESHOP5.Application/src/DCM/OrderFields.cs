/*
 * Holds detail-line and voucher shapes used with bills, plus two equality comparers. TIDetailDTO
 * and TODetailDTO extend BaseBusinessDetailDTO. DODetailDTO extends BaseFSBusinessDetailDTO and
 * adds pricing, price-area, supplier and category-name fields. Most price, total and quantity
 * decimals pass through a custom Json.NET decimal converter, and produce_date and valid_date use a
 * day-precision date converter. The comparers let collections such as LINQ's Distinct or a HashSet
 * treat detail lines sharing a flow_id as one.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;
using System.Collections.Generic;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Matches TODetailDTO lines by flow_id alone, so two lines with different prices or quantities
    /// but the same flow_id count as equal.
    /// </summary>
    public class TODetailsDTOComparer : IEqualityComparer<TODetailDTO>
    {

        public bool Equals(TODetailDTO x, TODetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(TODetailDTO obj)
        {
           // The hash comes from the ToString text of the whole object, not from flow_id. Hashed
           // collections call this first and only call Equals for lines whose hashes match.
           return  obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// Same rule as the TO comparer, applied to DODetailDTO through the flow_id it inherits from
    /// BaseFSBusinessDetailDTO.
    /// </summary>
    public class DODetailsDTOComparer : IEqualityComparer<DODetailDTO>
    {

        public bool Equals(DODetailDTO x, DODetailDTO y)
        {
            return x.flow_id == y.flow_id;
        }

        public int GetHashCode(DODetailDTO obj)
        {
            return obj.ToString().GetHashCode();
        }
    }

    /// <summary>
    /// A flat voucher summary with no base class. It pairs branch codes with names three times:
    /// branch_no, d_branch_no and the _01 pair.
    /// </summary>
    public class DOVoucherNoDTO
    {
        public string sheet_no { get; set; }
        public string order_status { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// Only oper_date goes through the custom date-time converter; work_date just below has no
        /// converter attribute.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public DateTime? work_date { get; set; }
        
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string branch_no_01 { get; set; }
        public string branch_name_01 { get; set; }

        /// <summary>
        /// 供应商编码
        /// </summary>
        public string supply_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string supply_name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        public string Used_Voucher { get; set; }
        public string Used_VoucherText { get; set; }
    }
    /// <summary>
    /// 调货单明细
    /// </summary>
    public class TIDetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 调货零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 调货零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        /// <summary>
        /// 调货毛利率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 商品生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 商品到效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// item_barcode, stock_type, product_area and vip_price carry no converter, unlike the
        /// price, total and date fields above them.
        /// </summary>
        public string item_barcode { get; set; }
        public string stock_type { get; set; }
        public string product_area { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
    }

    /// <summary>
    /// Same fields and converters as TIDetailDTO, plus an unconverted valid_days decimal.
    /// </summary>
    public class TODetailDTO : BaseBusinessDetailDTO
    {
        /// <summary>
        /// 调货零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 调货零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        /// <summary>
        /// 调货毛利率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 商品生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 商品到效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        public string item_barcode { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string stock_type { get; set; }

        public string product_area { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
        /// <summary>
        /// 有效期天数
        /// </summary>
        public decimal? valid_days { get; set; }
    }

    /// <summary>
    /// Built on BaseFSBusinessDetailDTO rather than BaseBusinessDetailDTO, which the TI and TO
    /// details use.
    /// </summary>
    public class DODetailDTO : BaseFSBusinessDetailDTO
    {
        /// <summary>
        /// 零售价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_price { get; set; }
        /// <summary>
        /// 零售金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sale_total { get; set; }
        /// <summary>
        /// large_qty shares the decimal converter with the price and total fields.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? large_qty { get; set; }
        /// <summary>
        /// 基本价
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? base_price { get; set; }
        /// <summary>
        /// 门店平均折扣率
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? avg_rate { get; set; }
        /// <summary>
        /// 生产日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? produce_date { get; set; }
        /// <summary>
        /// 到效期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 商品类型
        /// </summary>
        public string stock_type { get; set; }

        public string product_area { get; set; }
        /// <summary>
        /// 会员价
        /// </summary>
        public decimal? vip_price { get; set; }
        /// <summary>
        /// valid_days, vip_price, orgi_price and apprv_price skip the custom decimal converter that
        /// sale_price, base_price and order_qty use.
        /// </summary>
        public decimal? valid_days { get; set; }     
        //价区号
        public string place_no { get; set; }   
        //价区名称
        public string place_name { get; set; }
        public string sup_name { get; set; }
        /// <summary>
        /// 分类名
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 品牌名
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// orgi_price and apprv_price sit beside base_price, but unlike it they have no converter
        /// attribute.
        /// </summary>
        public decimal? orgi_price { get; set; }
        public decimal? apprv_price { get; set; }
        /// <summary>
        /// 订单数量
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? order_qty { get; set; }


    }
}
