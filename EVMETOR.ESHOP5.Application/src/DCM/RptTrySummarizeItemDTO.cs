/*
 * Holds one row of the item transfer summary, keyed by item with no branch fields. Its amount
 * properties share their names with the fields of the columns that RptTrySummarizeItemColumnCtrl
 * adds.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeItemDTO : BaseReportDTO
    {
        public string item_no { get; set; }

        public string item_name { get; set; }

        public string item_subno { get; set; }

        public string item_clsno { get; set; }

        public string item_clsname { get; set; }

        public string item_brand { get; set; }

        public string item_brandname { get; set; }

        public string item_size { get; set; }

        public string unit_no { get; set; }

        /// <summary>
        /// The amounts are nullable, so a row can leave any total empty instead of reporting zero.
        /// </summary>
        public Nullable<decimal> sale_total { get; set; }

        public Nullable<decimal> mo_qty { get; set; }

        public Nullable<decimal> mo_amt { get; set; }

        public Nullable<decimal> notax_mo_amt { get; set; }

        public Nullable<decimal> mi_qty { get; set; }

        public Nullable<decimal> mi_amt { get; set; }

        public Nullable<decimal> notax_mi_amt { get; set; }

        public Nullable<decimal> tax_amt { get; set; }
    }
}
