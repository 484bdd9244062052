/*
 * One report row, keyed by the branch code and name the query returns.
 */
using System;

namespace EVMETOR.ESHOP5.Application.Pur
{
    public partial class RptPurchaseItemQueryBranchDTO : Core.BaseReportDTO
    {
        public String branch_no { get; set; }
        public String branch_name { get; set; }

    }
}
