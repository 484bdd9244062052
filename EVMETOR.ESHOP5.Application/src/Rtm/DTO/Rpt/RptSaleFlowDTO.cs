using System;
using System.ComponentModel.DataAnnotations.Schema;
using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Rtm.DTO.Rpt
{
    /// <summary>
    /// 销售明细（按小票号） 列表传输层对象
	/// </summary>
	public class RptSaleFlowDTO: BaseReportDTO
	{
		/// <summary>
		/// 销售方式
		/// </summary>
		public string sell_way{ get; set; }

		/// <summary>
		/// 分店编码
		/// </summary>
		public string branch_no{ get; set; }

		/// <summary>
		/// 分店名称
		/// </summary>
		public string branch_name{ get; set; }

		/// <summary>
		/// 小票号
		/// </summary>
		public string flow_no{ get; set; }
        /// <summary>
        /// 交易日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

		/// <summary>
		/// 新品日期
		/// </summary>
        public DateTime? newprod_tiem { get; set; }
        
		/// <summary>
		/// 商品编码
		/// </summary>
		public string item_no{ get; set; }

		/// <summary>
		/// 商品名称
		/// </summary>
		public string item_name{ get; set; }
        /// <summary>
        /// 商品规格
        /// </summary>
        public string item_size { get; set; }
        /// <summary>
        /// 计价单位ID
        /// </summary>
        public string unit_no { get; set; }
		/// <summary>
		/// 数量
		/// </summary>
		public decimal? sale_qty{ get; set; }

		/// <summary>
		/// 售价
		/// </summary>
		public decimal? sale_price{ get; set; }

		/// <summary>
		/// 售价金额
		/// </summary>
		public decimal? sale_amt{ get; set; }

		/// <summary>
		/// 折让金额
		/// </summary>
		public decimal? discount_amt{ get; set; }

		/// <summary>
		/// 原价
		/// </summary>
		public decimal? source_price{ get; set; }

		/// <summary>
		/// 原价金额（元）
		/// </summary>
		public decimal? source_amt{ get; set; }

		/// <summary>
		/// 进价
		/// </summary>
		public decimal? in_price{ get; set; }

		/// <summary>
		/// 进价金额（元）
		/// </summary>
		public decimal? in_amt{ get; set; }

		/// <summary>
		/// 生产日期
		/// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? produce_date { get; set; }

		/// <summary>
		/// 有效期至
		/// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }

		/// <summary>
		/// 单品编码
		/// </summary>
		public string item_subno{ get; set; }

		/// <summary>
		/// 货品分类编码
		/// </summary>
		public string item_clsno{ get; set; }

		/// <summary>
		/// 货品分类名称
		/// </summary>
		public string item_clsname{ get; set; }

		/// <summary>
		/// 会员编码
		/// </summary>
		public string vip_no{ get; set; }

		/// <summary>
		/// 会员卡号
		/// </summary>
		public string card_no{ get; set; }

		/// <summary>
		/// 会员名称
		/// </summary>
		public string vip_name{ get; set; }

		/// <summary>
		/// 操作员ID
		/// </summary>
		public string oper_id{ get; set; }

		/// <summary>
		/// 操作员名称
		/// </summary>
		public string oper_name{ get; set; }

		/// <summary>
		/// 营业员ID
		/// </summary>
		public string sale_man{ get; set; }

		/// <summary>
		/// 营业员名称
		/// </summary>
		public string sale_name{ get; set; }

		/// <summary>
		/// 品牌编码
		/// </summary>
		public string item_brand{ get; set; }

		/// <summary>
		/// 品牌名称
		/// </summary>
		public string item_brandname{ get; set; }

		/// <summary>
		/// 退货原因
		/// </summary>
		public string ret_memo{ get; set; }

		/// <summary>
		/// 折扣率
		/// </summary>
		public decimal? discount{ get; set; }

		/// <summary>
		/// 货品属性
		/// </summary>
		public string spec_name{ get; set; }

		/// <summary>
		/// 供应商代码
		/// </summary>
		public string supcust_no{ get; set; }

		/// <summary>
		/// 供应商名称
		/// </summary>
		public string sup_name{ get; set; }

		/// <summary>
		/// 备注
		/// </summary>
		public string memo{ get; set; }

		/// <summary>
		/// 面料成份名称
		/// </summary>
		public string fabric_name{ get; set; }

		/// <summary>
		/// 里料成份名称
		/// </summary>
		public string lining_name{ get; set; }

		/// <summary>
		/// 小票号
		/// </summary>
		public string voucher_no{ get; set; }

		/// <summary>
		/// 商品扩展1
		/// </summary>
		public string pro_code1{ get; set; }

		/// <summary>
		/// 商品扩展2
		/// </summary>
		public string pro_code2{ get; set; }

		/// <summary>
		/// 商品扩展3
		/// </summary>
		public string pro_code3{ get; set; }

		/// <summary>
		/// 商品扩展4
		/// </summary>
		public string pro_code4{ get; set; }

		/// <summary>
		/// 商品扩展5
		/// </summary>
		public string pro_code5{ get; set; }

		/// <summary>
		/// 商品扩展6
		/// </summary>
		public string pro_code6{ get; set; }

		/// <summary>
		/// 方案号
		/// </summary>
		public string plan_no{ get; set; }

		/// <summary>
		/// 商品编码
		/// </summary>
		public string item_barcode{ get; set; }

		/// <summary>
		/// 颜色ID
		/// </summary>
		public string color_id{ get; set; }

		/// <summary>
		/// 尺码ID
		/// </summary>
		public string size_id{ get; set; }

		/// <summary>
		/// 颜色名称
		/// </summary>
		public string color_name{ get; set; }

		/// <summary>
		/// 尺码名称
		/// </summary>
		public string size_name{ get; set; }

		/// <summary>
		/// 年份
		/// </summary>
		public string year_no{ get; set; }

		/// <summary>
		/// 季节ID
		/// </summary>
		public string season_no{ get; set; }

		/// <summary>
		/// 季节名称
		/// </summary>
		public string season_name{ get; set; }

	}
}
