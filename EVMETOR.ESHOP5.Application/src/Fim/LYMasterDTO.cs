/*
 * Master DTO for the LY sheets; LYAppService maps it to and from t_fm_sup_rebate_master, with
 * sup_no standing for the entity's supcust_no.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Fim
{
    public class LYMasterDTO : BaseSheetMasterDTO
    {
        /// <summary>
        /// Set to true by DealApproveReturnMasterDTO after an approval.
        /// </summary>
        public bool isApproved { get; set; }
        public string approve_flag { get; set; }
        public Nullable<int> inout_flag { get; set; }

        /// <summary>
        /// Mapped to supcust_no on the master entity in both directions.
        /// </summary>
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
        /// <summary>
        /// start_date and end_date use EvmetorDateTimeYMDConverter, unlike the
        /// EvmetorDateTimeConverter on work_date and pay_date.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? start_date { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeYMDConverter))]
        public DateTime? end_date { get; set; }

        public Nullable<decimal> num1 { get; set; }
        public Nullable<decimal> num2 { get; set; }

        public Nullable<decimal> notax_amt { get; set; }
        public Nullable<decimal> tax_amt { get; set; }
        public Nullable<decimal> sum_amount { get; set; }
        public Nullable<decimal> get_amt { get; set; }
        public Nullable<decimal> sub_amt { get; set; }
        public Nullable<decimal> withtax_amt { get; set; }
        public string sup_acct_back { get; set; }
        public string sup_acct_no { get; set; }
        public string sup_tax_no { get; set; }
        public string sup_addr { get; set; }
        public string other2 { get; set; }
        public string audit_status { get; set; }
    }
}
