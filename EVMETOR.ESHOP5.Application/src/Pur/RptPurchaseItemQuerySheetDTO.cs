/*
 * Carries one row of a sheet-level purchase report: the sheet's header fields (branch, supplier,
 * operator, approver, dates, approval flag, memo) plus its quantity, amount, tax and return
 * totals, for JSON output.
 */
using Newtonsoft.Json;
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public class RptPurchaseItemQuerySheetDTO:EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string sheet_no { get; set; }

        public string branch_no { get; set; }

        public string branch_name { get; set; }

        public string supcust_no { get; set; }

        public string sup_name { get; set; }

        public string voucher_no { get; set; }

        public string pay_way { get; set; }

        /// <summary>
        /// Both dates go through the shared custom converter when serialized, instead of the
        /// default JSON date format.
        /// </summary>
        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }

        [JsonConverter(typeof(EVMETOR.ESHOP5.Common.EvmetorDateTimeConverter))]
        public DateTime? work_date { get; set; }

        public string oper_id { get; set; }

        public string oper_name { get; set; }

        public string confirm_man { get; set; }

        public string confirm_manname { get; set; }

        /// <summary>
        /// The numeric totals are nullable, so a column the query leaves empty stays null rather
        /// than becoming 0.
        /// </summary>
        public decimal? sheet_amt { get; set; }

        public string approve_flag { get; set; }

        public string memo { get; set; }

        public decimal? sml_real_qty { get; set; }

        public decimal? sml_sub_amt { get; set; }

        public decimal? sub_tax_amt { get; set; }

        public decimal? tax_amt { get; set; }

        public decimal? real_qty { get; set; }

        public decimal? sub_amt { get; set; }

        public decimal? return_qty { get; set; }

        public decimal? return_amt { get; set; }
    }
}
