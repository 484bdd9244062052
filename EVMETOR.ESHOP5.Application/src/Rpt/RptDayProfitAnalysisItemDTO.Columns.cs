namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 日利润分析表
    /// </summary>
    public partial class RptDayProfitAnalysisItemDTO : Core.BaseReportDTO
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
        /// 日期
        /// </summary>
        public string oper_date { get; set; }


        /// <summary>
        /// 商品代码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品货号
        /// </summary>
        public string item_subno { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 商品进货方式
        /// </summary>
        public string item_sup_flag { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 销售成本
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? avg_profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? avg_percent { get; set; }

		/// <summary>
		/// 进价
		/// </summary>
		public decimal? price { get; set; }

		/// <summary>
		/// 档案售价
		/// </summary>
		public decimal? sale_price { get; set; }

		/// <summary>
		/// 类别编码
		/// </summary>
		public string item_clsno { get; set; }

		/// <summary>
		/// 类别名称
		/// </summary>
		public string item_clsname { get; set; }

		/// <summary>
		/// 品牌编码
		/// </summary>
		public string item_brand { get; set; }

		/// <summary>
		/// 品牌名称
		/// </summary>
		public string item_brandname { get; set; }

		/// <summary>
		/// 供应商
		/// </summary>
		public string supcust_name { get; set; }
    }
}
