using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    /// <summary>
    /// One row of the price change query: the old and new value for each price type of an item on a
    /// price sheet. Every price is nullable, so a type the row does not carry comes back as null,
    /// not zero.
    /// </summary>
    public class RptPriceChangeQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 商品号
        /// </summary>
        public string item_no { get; set; }
        /// <summary>
        /// 商品单位
        /// </summary>
        public string unit_no { get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 商品描述
        /// </summary>
        public string item_name { get; set; }
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_list { get; set; }
        /// <summary>
        /// 生效日期
        /// </summary>
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 原进价
        /// </summary>
        public decimal? old_price { get; set; }
        /// <summary>
        /// 新进价
        /// </summary>
        public decimal? new_price { get; set; }
        /// <summary>
        /// 原售价
        /// </summary>
        public decimal? old_price1 { get; set; }
        /// <summary>
        /// 新售价
        /// </summary>
        public decimal? new_price1 { get; set; }
        /// <summary>
        /// 原批发价
        /// </summary>
        public decimal? old_price2 { get; set; }
        /// <summary>
        /// 新批发价
        /// </summary>
        public decimal? new_price2 { get; set; }
        /// <summary>
        /// 原配送价
        /// </summary>
        public decimal? old_price3 { get; set; }
        /// <summary>
        /// 新配送价
        /// </summary>
        public decimal? new_price3 { get; set; }
        /// <summary>
        /// 原会员价
        /// </summary>
        public decimal? old_price4 { get; set; }
        /// <summary>
        /// 新会员价
        /// </summary>
        public decimal? new_price4 { get; set; }
        /// <summary>
        /// 原会员价2
        /// </summary>
        public decimal? old_vip2 { get; set; }
        /// <summary>
        /// 新会员价2
        /// </summary>
        public decimal? new_vip2 { get; set; }
        /// <summary>
        /// 原会员价3
        /// </summary>
        public decimal? old_vip3 { get; set; }
        /// <summary>
        /// 新会员价3
        /// </summary>
        public decimal? new_vip3 { get; set; }
        /// <summary>
        /// 原会员价4
        /// </summary>
        public decimal? old_vip4 { get; set; }
        /// <summary>
        /// 新会员价4
        /// </summary>
        public decimal? new_vip4 { get; set; }
        /// <summary>
        /// 原会员价5
        /// </summary>
        public decimal? old_vip5 { get; set; }
        /// <summary>
        /// 新会员价5
        /// </summary>
        public decimal? new_vip5 { get; set; }
        /// <summary>
        /// 价格单号码
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 商品类别
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 供应商
        /// </summary>
        public string pro_code1 { get; set; }
        /// <summary>
        /// 主供应商
        /// </summary>
        public string pro_code2 { get; set; }
        /// <summary>
        /// 经营方式
        /// </summary>
        public string pro_code3 { get; set; }
        /// <summary>
        /// 交货方式
        /// </summary>
        public string pro_code4 { get; set; }
        /// <summary>
        /// 价格优先级
        /// </summary>
        public string pro_code5 { get; set; }
        /// <summary>
        /// 产地
        /// </summary>
        public string pro_code6 { get; set; }
        /// <summary>
        /// 生效状态
        /// </summary>
        public string valid_flag { get; set; }
    }
}
