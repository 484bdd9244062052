/*
 * Row of the branch transfer profit report: sending and receiving branch numbers and names,
 * outgoing (mo_) and incoming (mi_) quantities and amounts, untaxed amounts, tax, margin and
 * margin rate.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptBranchProfitDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }

        public decimal? mo_qty { get; set; }
        public decimal? mo_amt { get; set; }
        public decimal? mo_costprofit { get; set; }
        public decimal? mo_costrate { get; set; }
        public decimal? notax_mo_amt { get; set; }

        public decimal? mi_qty { get; set; }
        public decimal? mi_amt { get; set; }
        public decimal? notax_mi_amt { get; set; }
        public decimal? tax_amt { get; set; }
    }
}
