/*
 * Carries one row of the per-branch item transfer summary, keyed by the branch pair and the item.
 * Its amount property names match the fields of the columns that
 * RptTrySummarizeItemBranchColumnCtrl adds.
 */
using System;
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptTrySummarizeItemBranchDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public string branch_name { get; set; }

        /// <summary>
        /// Paired with branch_no above, so each row belongs to one pair of branches as well as one
        /// item.
        /// </summary>
        public string d_branch_no { get; set; }

        public string d_branch_name { get; set; }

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
        /// Nullable so that a row can carry no value for an amount; a null stays null rather than
        /// turning into zero.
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
