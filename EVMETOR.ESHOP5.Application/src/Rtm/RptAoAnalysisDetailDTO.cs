using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 商超费用统计明细 dto
    /// </summary>
    public class RptAoAnalysisDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 科目编号
        /// </summary>
        public string fee_code { get; set; }

        /// <summary>
        /// 科目名称
        /// </summary>
        public string fee_name { get; set; }

        /// <summary>
        /// 销售单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 费用金额
        /// </summary>
        public decimal? fee_amount { get; set; }

        /// <summary>
        /// 经手人
        /// </summary>
        public string order_mans { get; set; }

        /// <summary>
        /// 付款方式名
        /// </summary>
        public string pay_wayName { get; set; }

        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 主表备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 明细备注
        /// </summary>
        public string detail_memo { get; set; }
    }
}
