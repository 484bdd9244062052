using Newtonsoft.Json.Linq;

namespace EVMETOR.ESHOP5.Application.DCM
{
    /// <summary>
    /// Row shape for the class summary. The amount field names match the column fields added by
    /// RptTrySummarizeClassColumnCtrl.
    /// </summary>
    public class RptTrySummarizeClassDTO : EVMETOR.ESHOP5.Application.Core.BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string d_branch_no { get; set; }
        public string d_branch_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// Quantities and amounts are nullable decimals, so a null column maps to null rather than
        /// zero.
        /// </summary>
        public decimal? mo_qty { get; set; }
        public decimal? mo_amt { get; set; }
        public decimal? notax_mo_amt { get; set; }
        public decimal? mi_qty { get; set; }
        public decimal? mi_amt { get; set; }
        public decimal? notax_mi_amt { get; set; }
        public decimal? tax_amt { get; set; }
    }
}
