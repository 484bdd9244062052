/*
 * Master DTO for the NG sheets. NGAppService maps sup_no to the entity's supcust_no, and after
 * approval it sets isApproved, confirm_man and confirm_manName. work_date and pay_date are
 * formatted by EvmetorDateTimeConverter.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class NGMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }
        public Nullable<int> inout_flag { get; set; }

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

        public string audit_status { get; set; }
    }
}
