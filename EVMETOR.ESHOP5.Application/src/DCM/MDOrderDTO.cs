/*
 * Flat order list row for JSON output, holding the sheet and supplementary order numbers, approval
 * state, branch and supplier names, amount, operator, status, confirmer and memo.
 */
using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Core;
using System;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class MDOrderDTO
    {
        public string sheet_no { get; set; }//单号
        public string db_no { get; set; }//补订号
        public bool approved { get; set; }//是否已审核
        public string branch_name { get; set; }//总部门店
        public string d_branch_name { get; set; }//配送门店
        public string sup_name { get; set; }//供应商
        /// <summary>
        /// The amount and the operator date are written and read through the project's own
        /// Newtonsoft converters instead of default formatting.
        /// </summary>
        [JsonConverter(typeof(EvmetorDecimalConverter))]
        public decimal? sheet_amt { get; set; }
        public string oper_name { get; set; }
        [JsonConverter(typeof(EvmetorDateTimeConverter))]
        public DateTime? oper_date { get; set; }
        public string order_status { get; set; }
        public string confirm_manName { get; set; }
        public string memo { get; set; }

    }
}
