using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// One row of the DI document query list. It is a flat record.
    /// </summary>
    public class DIOrderDTO
    {
        /// <summary>
        /// 交货单编号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 是否已Approve
        /// </summary>
        public bool approved { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 对方门店名称
        /// </summary>
        public string d_branch_name { get; set; }

        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }

        /// <summary>
        /// 单据金额
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public Nullable<decimal> sheet_amt { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 操作时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> oper_date { get; set; }

        /// <summary>
        /// String statuses whose value sets are not fixed here. This row carries no approval flags.
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 确认人姓名
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        public string audit_status { get; set; }
    }
}
