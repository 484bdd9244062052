using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 报表DTO类
    /// </summary>
    public class RptBranchFundsQueryAccountsReceivableDetailDTO: BaseReportDTO
    {
        /// <summary>
        /// 单位编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 单位名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 凭证编号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 单据名称
        /// </summary>
        public string sheet_name { get; set; }

        /// <summary>
        /// 应收金额
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 已收金额
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 未收金额
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        /// <summary>
        /// 录单日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [Newtonsoft.Json.JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
    }
}
