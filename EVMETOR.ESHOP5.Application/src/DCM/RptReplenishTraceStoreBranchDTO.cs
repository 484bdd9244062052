/*
 * Holds one row of the branch-pair summary: codes and names for both branches, and the summed
 * quantities, amounts and tax as nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.DCM
{
    public class RptReplenishTraceStoreBranchDTO:BaseReportDTO
	{
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? real_amt { get; set; }
        public decimal? order_qty { get; set; }
        public decimal? order_amt { get; set; }
        public decimal? tax_amt { get; set; }
	}
}
