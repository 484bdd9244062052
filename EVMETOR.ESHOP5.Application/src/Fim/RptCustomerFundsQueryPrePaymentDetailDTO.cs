using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One customer prepayment row. no_pay_amt equals should_amt minus already_amt.
    /// </summary>
    public class RptCustomerFundsQueryPrePaymentDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 编码
        /// </summary>
        public  string supcust_no { get; set; }	

          /// <summary>
        /// 名称
        /// </summary>
        public  string  sup_name { get; set; }	

        /// <summary>
        /// 单号
        /// </summary>
        public  string voucher_no { get; set; }	
	
        /// <summary>
        /// 应收
        /// </summary>
        public  decimal? should_amt { get; set; }
	
        /// <summary>
        /// 已收
        /// </summary>
        public decimal?  already_amt { get; set; }
	
	 /// <summary>
        /// 未收款
        /// </summary>
        public decimal? no_pay_amt { get; set; }

	/// <summary>
        /// 日期
        /// </summary>
         [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }

	/// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

		/// <summary>
		/// Holds the bracketed payment way code followed by the payment name, for example [01]Cash.
		/// </summary>
		public string pay_way { get; set; }

    }
}
