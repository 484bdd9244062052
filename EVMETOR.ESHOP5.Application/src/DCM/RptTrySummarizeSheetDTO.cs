/*
 * Holds one row of the per-sheet transfer summary: the branch pair, the sheet's identifying and
 * status fields, and the summed quantities and amounts that RptTrySummarizeSheetAppService selects
 * and groups. The amount and date properties are nullable, so a missing value stays null.
 */
using System;
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeSheetDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

        public string sheet_no { get; set; }

        public string voucher_no { get; set; }

        public string order_status { get; set; }

        public string approve_flag { get; set; }

        public Nullable<decimal> mo_qty { get; set; }

        public Nullable<decimal> mo_amt { get; set; }

        public Nullable<decimal> notax_mo_amt { get; set; }

        public Nullable<decimal> mi_qty { get; set; }

        public Nullable<decimal> mi_amt { get; set; }

        public Nullable<decimal> notax_mi_amt { get; set; }

        public Nullable<decimal> tax_amt { get; set; }

        /// <summary>
        /// work_date is read and written through EvmetorDateTimeConverter instead of the default
        /// JSON date handling.
        /// </summary>
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public Nullable<DateTime> work_date { get; set; }

        public string memo { get; set; }
    }
}
