using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per archived sale line. Quantity and amounts carry the sign applied by the report
    /// query, so returns are negative.
    /// </summary>
    public class RptSaleFlowHisDTO : BaseReportDTO
    {
        /// <summary>
        ///  销售方式
        /// </summary>
        public string sell_way { get; set; }

        /// <summary>
        /// 店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 店名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 流水单号 
        /// </summary>
        public string flow_no { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 货号
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 品名
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 规格
        /// </summary>
        public string item_size { get; set; }

        /// <summary>
        /// 销售单位
        /// </summary>
        public string unit_no { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售价格
        /// </summary>
        public decimal? sale_price { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 后台零售价
        /// </summary>
        public decimal? source_price { get; set; }

        /// <summary>
        /// 零售金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? in_price { get; set; }

        /// <summary>
        /// 成本金额
        /// </summary>
        public decimal? in_amt { get; set; }

        /// <summary>
        /// 商品条码
        /// </summary>
        public string item_barcode { get; set; }

        //   生产日期
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

        //   有效期截止日
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

        /// <summary>
        /// 简码
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品分类号
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 商品分类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 会员卡号
        /// </summary>
        public string vip_no { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 会员姓名
        /// </summary>
        public string vip_name { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_id { get; set; }

        public string oper_name { get; set; }

        /// <summary>
        /// 营业员
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// Falls back to the default salesperson label when no matching salesperson exists.
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        /// <summary>
        /// 退款原因
        /// </summary>
        public string ret_memo { get; set; }

        /// <summary>
        /// 折扣比例
        /// </summary>
        public decimal? discount { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string spec_name { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_no { get; set; }

        public string sup_name { get; set; }

        /// <summary>
        /// 商品备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 支付凭证号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 商品属性1
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 商品属性2
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 商品属性3
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 商品属性4
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 商品属性5
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 商品属性6
        /// </summary>
        public string pro_code6 { get; set; }
    }

    
}
