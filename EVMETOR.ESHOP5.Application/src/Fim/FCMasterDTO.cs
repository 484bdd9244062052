/*
 * Holds the master fields of a charge sheet as sent to clients, on top of the base sheet master
 * DTO. The approve hook fills isApproved, confirm_man and confirm_manName. Both nullable dates are
 * serialized through the project's own date converter.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class FCMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { get; set; }
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        /// <summary>
        /// work_date is set from the master when the sheet is approved.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
    }
}
