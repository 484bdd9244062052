/*
 * Holds one row of the per-branch stock-count analysis. Each row gives book stock, counted and
 * surplus or shortage quantities, plus amounts at purchase price and at sale price.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// The properties take the column aliases produced by RptPDSheetAnalysisBranchAppService.
    /// </summary>
    public class RptPDSheetAnalysisBranchDTO : BaseReportDTO
    {

        
        /// <summary>
        /// branch_no holds only the first four characters of the warehouse number, because the rows
        /// are grouped on them.
        /// </summary>
        public string branch_no { get; set; }//门店编号
        public string branch_name { get; set; }//门店名称
        public decimal? stock_qty { get; set; }//盘点账存（表头）
        public decimal? check_qty { get; set; }//盘点数（表头）
        public decimal? balance_qty { get; set; }//盈亏数（表头）
        public decimal? in_amt { get; set; }//盈亏金额（进价）（表头）
        public decimal? sale_amt { get; set; }//盈亏金额（售价）(表头)
        public decimal? salePrice { get; set; }//盘点金额售价
        public decimal? inPrice { get; set; }//盘点金额进价
    }
}
