namespace EVMETOR.ESHOP5.Application.Stm
{
    using Newtonsoft.Json;
    using EVMETOR.ESHOP5.Common;
    using System;

    /// <summary>
    /// Order header for price-change sheets. oper_date is read and written through
    /// EvmetorDateTimeConverter instead of the default Json.NET date handling, so its text form
    /// follows that converter. Every other field is a plain string and passes through unchanged.
    /// </summary>
    public class PCOrderDTO
    {
        /// <summary>
        /// 操作员代码
        /// </summary>
        public string oper_id { get; set; }

        /// <summary>
        /// 操作单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 经办人
        /// </summary>
        public string approved { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 业务单位名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 操作员
        /// </summary>
        public string oper_name { get; set; }

        /// <summary>
        /// 录入日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        /// <summary>
        /// 审核人
        /// </summary>
        public string confirm_manName { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }

        /// <summary>
        /// 企业公司标志
        /// </summary>
        public string branch_flag { get; set; }

        /// <summary>
        /// 企业公司标志
        /// </summary>
        public string flag_name { get; set; }

        /// <summary>
        /// 导入标志
        /// </summary>
        public string import_flag { get; set; }

        /// <summary>
        /// 审核状态
        /// </summary>
        public string audit_status { get; set; }
    }
}
