using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 供应商资金-查询供应商账款明细DTO
    /// </summary>
    public class RptSupplierFundsQueryAccountsPayableDetailDTO : BaseReportDTO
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
        /// 单据编号
        /// </summary>
        public string voucher_no { get; set; }

        /// <summary>
        /// 单据名称
        /// </summary>
        public string sheet_name { get; set; }

        /// <summary>
        /// 金额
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
        /// 会计日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? acc_date { get; set; }

        /// <summary>
        /// 录入日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
