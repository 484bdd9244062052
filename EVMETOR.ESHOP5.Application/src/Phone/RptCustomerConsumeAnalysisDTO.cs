namespace EVMETOR.ESHOP5.Application.Phone
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    /// 客户销售统计DTO
    /// </summary>
    public class RptCustomerConsumeAnalysisDTO : BasePhoneReportDTO
    {
        /// <summary>
        ///  机构名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 销售日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? pos_amt { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public int? sum_qty { get; set; }

        /// <summary>
        /// 平均折扣
        /// </summary>
        public decimal? avg_price { get; set; }

        /// <summary>
        /// 会员平均折扣
        /// </summary>
        public decimal? vip_avg_price { get; set; }

        /// <summary>
        /// 顺客平均折扣
        /// </summary>
        public decimal? sk_avg_price { get; set; }


        /// <summary>
        /// 会员销售金额
        /// </summary>
        public decimal? vip_sale_amt { get; set; }

        /// <summary>
        /// 顺客销售金额
        /// </summary>
        public decimal? sk_sale_amt { get; set; }

        /// <summary>
        /// 会员销售数量
        /// </summary>
        public int vip_sale_qty { get; set; }

        /// <summary>
        /// 顺客销售数量
        /// </summary>
        public int sk_sale_qty { get; set; }
    }
}
