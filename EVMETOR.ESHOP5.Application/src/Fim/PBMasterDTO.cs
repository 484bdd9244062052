/*
 * Master-side fields of a PB sheet for clients: the same set as the FC master DTO plus file_name.
 * The approve hook sets isApproved, confirm_man and confirm_manName. Both nullable dates use the
 * project's date converter when serialized to JSON.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Common;
using System;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public partial class PBMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { get; set; }
        public int? inout_flag { get; set; }
        public string sup_no { get; set; }
        public string sup_name { get; set; }
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string confirm_man { get; set; }
        public string confirm_manName { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? pay_date { get; set; }
        public string file_name { get; set; }
    }
}
