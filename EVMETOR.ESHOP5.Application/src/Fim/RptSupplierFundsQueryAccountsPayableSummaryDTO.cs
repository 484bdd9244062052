using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 供应商资金-查询供应商账款汇总DTO
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableSummaryDTO : BaseReportDTO
    {
        /// <summary>
        /// 业务单位编号
        /// </summary>
        public string supcust_no { get; set; }

        /// <summary>
        /// 业务单位名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 期初发生的返利金额
        /// </summary>
        public decimal? pb_sheet_amt { get; set; }

        /// <summary>
        /// 应付金额
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 已付金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 实付优惠金额
        /// </summary>
        public decimal? already_amt2 { get; set; }

        /// <summary>
        /// 未付金额
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        /// <summary>
        /// 期末结余
        /// </summary>
        public decimal? pb_balances { get; set; }

        /// <summary>
        /// 库存金额
        /// </summary>
        public decimal? stock_amt { get; set; }

         /// <summary>
        /// 期初未付
        /// </summary>
         public decimal? last_no_pay_amt { get; set; }

         /// <summary>
         /// 期末未付
         /// </summary>
         public decimal? total_no_pay_amt { get; set; }

         /// <summary>
         /// 进价金额
         /// </summary>
         public decimal? avg_cost_amt { get; set; }
    }
}
