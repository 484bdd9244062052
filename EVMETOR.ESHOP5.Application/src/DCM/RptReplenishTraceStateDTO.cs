using Newtonsoft.Json;
using System;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;


namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// 要货单状态查询DTO
    /// </summary>
    public class RptReplenishTraceStateDTO : BaseReportDTO
    {
        /// <summary>
        /// 发货分店编号
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 发货分店名称
        /// </summary>
        public string dbranch_name { get; set; } 

        /// <summary>
        /// 要货分店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 要货分店名称
        /// </summary>
        public string branch_name { get; set; } 

        /// <summary>
        /// 单号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 单据状态
        /// </summary>
        public string order_status { get; set; }
        /// <summary>
        /// 分店入库标志
        /// </summary>
        public string in_flag { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 期望交货日
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
    }
}
