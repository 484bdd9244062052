using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Fim
{
    /// <summary>
    /// 收款单
    /// </summary>
    public class RCMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// 是否审核 0-未审核/1-已审核
        /// </summary>
        public bool isApproved { get; set; }
        /// <summary>
        /// 审核标志 0-未审核/1-已审核
        /// </summary>
        public string approve_flag { get; set; }
        /// <summary>
        /// 销售标志 1-客户销售退货单/2-供应商进货退货单
        /// </summary>
        public int? inout_flag { get; set; }
        /// <summary>
        /// 供应商编码
        /// </summary>
        public string sup_no { get; set; }
        /// <summary>
        /// 供应商名称
        /// </summary>
        public string sup_name { get; set; }
        /// <summary>
        /// 销售门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 销售门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 审核人姓名
        /// </summary>
        public string confirm_manName { get; set; }


        /// <summary>
        /// 审核时间
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        /// <summary>
        /// 款项状态
        /// 0：未结清      1:已结清
        /// </summary>
        public string audit_status { get; set; }
        /// <summary>
        /// 付款付款方式编码
        /// </summary>
        public string pay_way { get; set; }
        /// <summary>
        /// 付款方式名称
        /// </summary>
        public string pay_name { get; set; }

    }
}
