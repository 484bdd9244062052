using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Wsm
{
    /// <summary>
    /// 销售提成汇总表DTO
    /// </summary>
    public class RptSaleCommissionsSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 员工编码
        /// </summary>
        public string order_man { get; set; }

        /// <summary>
        /// 员工姓名
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 应付提成
        /// </summary>
        public decimal? sum_money { get; set; }

        /// <summary>
        /// 已付提成
        /// </summary>
        public decimal? dpfm_amt { get; set; }

        /// <summary>
        /// 欠提成
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}
