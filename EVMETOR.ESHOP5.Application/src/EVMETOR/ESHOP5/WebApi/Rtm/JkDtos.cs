/*
 * Data-transfer objects for a JK sheet: a master header, its detail lines, and a row type for
 * sheet lists, all serialized with Newtonsoft.Json. JKAppService fills and reads these, converting
 * masters to and from the t_rm_payin_master entity. Date fields use custom converters: full
 * date-time for work and pay dates, and a year-month-day form for selldate and payin_date.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using System;

namespace EVMETOR.ESHOP5.WebApi.Rtm
{
    /// <summary>
    /// A detail line. JKAppService.GetFooterDTO also uses this type for its single footer row, with
    /// cashier_id holding the label "合计" and par_value holding the summed total.
    /// </summary>
    public class JKDetailDTO : BaseSheetDetailDTO
    {
        public string pay_way { get;  set; }
        public string pay_name { get;  set; }
        /// <summary>
        /// GetDPDTOBySelectedSupcustNo sets this to 1 on every line it builds, together with rate
        /// 1.
        /// </summary>
        public int amount { get; set; }
        public decimal? par_value { get; set; }
        public decimal? rate { get; set; }
        public string memo { get; set; }
        public string cashier_id { get; set; }
        public string cashier_name { get; set; }
        
    }

    public class JKMasterDTO : BaseSheetMasterDTO
    {
        public string pay_way { get; set; }
        /// <summary>
        /// 付款方式名
        /// </summary>
        public string pay_name { get; set; }
        /// <summary>
        /// Set to true by DealApproveReturnMasterDTO after approval.
        /// </summary>
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        /// <summary>
        /// 确认人编号
        /// </summary>
        public string confirm_man { get; set; }
        /// <summary>
        /// 确认人姓名
        /// </summary>
        public string confirm_manName { get; set; }
        /// <summary>
        /// 制单日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        /// <summary>
        /// 付款日期
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
          /// <summary>
          /// Serialized as year-month-day, unlike work_date and pay_date, which use the full
          /// date-time converter.
          /// </summary>
          [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? selldate { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? payin_date { get; set; }
        /// <summary>
        /// CreateNewMaster zeroes the matching entity fields instead of copying these values, so
        /// whatever a client sends here is ignored when a sheet is created.
        /// </summary>
        public decimal? cheque { get; set; }
        public decimal? ccard { get; set; }
        public decimal? fcard { get; set; }
        public decimal? gcert { get; set; }
        public decimal? oncd { get; set; }
        public decimal? opay { get; set; }
        public string audit_status { get; set; }
    }

    public class JKOrderDTO
    {
        public string sheet_no { get; set; }
        public string branch_no { get; set; }
        public bool approved { get; set; }
        /// <summary>
        /// 销售中心名称 管理中心名称 补充
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// Uses a dedicated decimal converter, unlike the master's unconverted decimal fields.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_id { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }

    }

}
