namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row per 4-character store, day and salesperson.
    /// </summary>
    public class RptCustomerConsumeSaleManDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        /// <summary>
        /// 商户编码
        /// </summary>
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// 销售员编码
        /// </summary>
        public string sale_man { get; set; }

        public string sale_name { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public string oper_date { get; set; }

        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? pos_amt { get; set; }

        /// <summary>
        /// 消费笔数
        /// </summary>
        public int? pos_qty { get; set; }

        /// <summary>
        /// 日均单笔消费
        /// </summary>
        public decimal? avg_price { get; set; }
    }
}
