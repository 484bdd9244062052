using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Entity;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// One row of the customer funds summary. It holds either a settlement sheet or a prepayment,
    /// told apart by sheet_type.
    /// </summary>
    public class RptCustomerFundsQuerySummaryDTO : BaseReportDTO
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
        public  string sheet_no { get; set; }	

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }

        /// <summary>
        /// 付款方式
        /// </summary>
        public string pay_name { get; set; }

        /// <summary>
        /// 单据类型
        /// </summary>
        public string sheet_type { get; set; }

        /// <summary>
        /// 收款金额
        /// </summary>
        public decimal? should_amt { get; set; }

        /// <summary>
        /// 优惠金额
        /// </summary>
        public decimal? other_amt { get; set; }

        /// <summary>
        /// 应收
        /// </summary>
        public decimal? already_amt { get; set; }

        /// <summary>
        /// 未收
        /// </summary>
        public decimal? no_pay_amt { get; set; }

        /// <summary>
        /// 审核日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// The summary query returns no pay_way column, so this property stays null.
        /// </summary>
        public string pay_way { get; set; }
    }
}
