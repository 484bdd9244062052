/*
 * Holds report rows, where branch_no and mo_costrate receive the SQL columns with the same
 * aliases.
 */
namespace EVMETOR.ESHOP5.Application.DCM
{
    using EVMETOR.ESHOP5.Application.Core;
    /// <summary>
    /// 领用利润
    /// </summary>
    public partial class RptDeliveryProfitBrandDTO : BaseReportDTO
    {
        public string branch_no { get; set; }

        public decimal? mo_costrate { get; set; }

    }
}
