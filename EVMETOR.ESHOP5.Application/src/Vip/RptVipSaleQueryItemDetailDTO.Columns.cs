using System;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public partial class RptVipSaleQueryItemDetailDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 流水号
        /// </summary>
         public string flow_no { get; set; }
        /// <summary>
        /// 销售日期
        /// </summary>
         [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 品牌
        /// </summary>
        public string item_brandname { get; set; }
        /// <summary>
        /// 类别
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        ///货号 
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        ///商品名称 
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        ///条码 
        /// </summary>
        public string item_barcode { get; set; }
        /// <summary>
        ///颜色编码
        /// </summary>
        public string color_id { get; set; }
        /// <summary>
        /// 尺码编码
        /// </summary>
        public string size_id { get; set; }
        /// <summary>
        ///颜色 
        /// </summary>
        public string color_name { get; set; }
        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
        /// <summary>
        ///年份 
        /// </summary>
        public string year_no { get; set; }
        /// <summary>
        /// 季节编码
        /// </summary>
        public string season_no { get; set; }
        /// <summary>
        ///季节 
        /// </summary>
        public string season_name { get; set; }


        /// <summary>
        /// 生产日期
        /// </summary>
        public string produce_date { get; set; }

        /// <summary>
        /// 有效期
        /// </summary>
        public string valid_date { get; set; }
        /// <summary>
        /// 成本价
        /// </summary>
        public decimal? source_price { get; set; }
        /// <summary>
        /// 零售价
        /// </summary>
        public decimal? sale_price { get; set; }
        /// <summary>
        ///销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 收银员编码
        /// </summary>
        public string oper_id { get; set; }
        /// <summary>
        /// 收银员名称
        /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 导购员
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 卡号
        /// </summary>
        public string card_no { get; set; }
        /// <summary>
        /// 客户名称
        /// </summary>
        public string vip_name { get; set; }
        /// <summary>
        /// 生日
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? birthday { get; set; }
        /// <summary>
        /// 地址
        /// </summary>
        public string vip_add { get; set; }
        /// <summary>
        /// 办公电话
        /// </summary>
        public string vip_tel { get; set; }

        /// <summary>
        /// 移动电话
        /// </summary>
        public string mobile { get; set; }
        /// <summary>
        /// 发卡收银员
        /// </summary>
        public string oper_name1 { get; set; }
        /// <summary>
        /// 发卡门店名称
        /// </summary>
        public string card_issuer_branch_name { get; set; }

        /// <summary>
        /// 发卡导购员
        /// </summary>
        public string sale_name { get; set; }
    }
}
