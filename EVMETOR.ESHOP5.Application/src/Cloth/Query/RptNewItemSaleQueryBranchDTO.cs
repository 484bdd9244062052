/*
 * Adds a branch number and a decimal pos_amt to each report row.
 */
namespace EVMETOR.ESHOP5.Application.Cloth.Query
{
    // 商品销售分析报表dto（包括特殊的门店）
    public partial class RptNewItemSaleQueryBranchDTO : Core.BaseReportDTO
    {
        public string branch_no { get; set; }

        public decimal pos_amt { get; set; }


    }
}
