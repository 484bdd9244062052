using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Pur
{
    /// <summary>
    /// Row of the overdue-order report; the property names follow the aliases in the PurValide
    /// query.
    /// </summary>
    public class PurValideDTO : BaseReportDTO
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string sheet_no { get; set; }
        /// <summary>
        /// 分店编号
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 分店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 单据日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        /// <summary>
        /// 交货期限
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? valid_date { get; set; }
        /// <summary>
        /// 过期天数
        /// </summary>
        public int? cha_date { get; set; }
        /// <summary>
        /// 订单状态
        /// </summary>
        public string Order_status { get; set; }
        /// <summary>
        /// 业务员
        /// </summary>
        public string order_man { get; set; }
       /// <summary>
        /// 操作员名称
       /// </summary>
        public string oper_name { get; set; }
        /// <summary>
        /// 供应商编号
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

    }
}
