/*
 * Row shape of the requisition listing. branch_no/branch_name and d_branch_no/dbranch_name receive
 * the columns after RptTryQueryAppService's outer SELECT has swapped them back.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 补货申请查询 数据传输对象
    /// </summary>
    public class RptTryQueryDTO:BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string dbranch_name { get; set; }

        public string sheet_no { get; set; }

        public string order_status { get; set; }

        /// <summary>
        /// Serialized through EvmetorDateTimeConverter instead of the default date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public decimal? sheet_amt { get; set; }
    }
}
