/*
 * Two JSON data shapes for sheets. RPMasterDTO extends BaseSheetMasterDTO with approval, supplier,
 * branch, confirmer and payment fields. RPOrderDTO is a flat row with no base class. Both send
 * their nullable dates, and the order amount, through custom Json.NET converters, so those
 * converters set the JSON text format.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class RPMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// 是否已审核
        /// </summary>
        public bool isApproved { get; set; }
        /// <summary>
        /// Held separately from isApproved; nothing here keeps the two consistent.
        /// </summary>
        public string approve_flag { get; set; }
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        /// <summary>
        /// Json.NET uses this converter instead of its default date handling for this property, in
        /// both directions.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        public string pay_way { get; set; }
        public string pay_name { get; set; }
        public string audit_status { get; set; }
    }

    /// <summary>
    /// Inherits nothing, so none of BaseSheetMasterDTO's fields appear in this row.
    /// </summary>
    public class RPOrderDTO
    {
        public string sheet_no { get; set; }
        public bool approved { get; set; }
        public string branch_name { get; set; }
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }
        public string sup_name { get; set; }
    }
}
