/*
 * Declares the data shapes for FG sheets: a detail line with a charge code and name, an optional
 * sub_amt and a remark, and a master header with supplier, branch, approval and audit fields;
 * work_date and pay_date use the project's date-time JSON converter.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class FGDetailDTO : BaseSheetDetailDTO
    {
        public string charge_no { get; set; }
        public string charge_name { get; set; }
        public decimal? sub_amt { get; set; }
        public string remark { get; set; }
    }

    public class FGMasterDTO : BaseSheetMasterDTO
    {
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }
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
        public string audit_status { get; set; }
    }
}
