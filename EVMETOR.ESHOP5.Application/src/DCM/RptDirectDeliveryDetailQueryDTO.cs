/*
 * One row of the direct-delivery detail report, holding store, sheet, date and quantity values as
 * plain properties, with the operation time sent through a custom JSON converter.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using Newtonsoft.Json;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 直配单明细查询报表行
    /// </summary>
    public partial class RptDirectDeliveryDetailQueryDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店编号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        /// <summary>
        /// 单据号
        /// </summary>
        public string sheet_no { get; set; }

        public string produce_date { get; set; }

        public decimal? do_qty { get; set; }

        /// <summary>
        /// Goes through EvmetorDateTimeConverter instead of the default Json.NET date handling, and
        /// the value may be null.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

    }
}
