using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Stm
{
    /// <summary>
    /// One row per sending and receiving branch pair, with summed quantity and amount.
    /// </summary>
    public class RptIOSheetAnalysisWSDTO : BaseReportDTO
    {
        /// <summary>
        /// 转出仓库编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 转出仓库名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 转入仓库编码
        /// </summary>
        public string d_branch_no { get; set; }
        /// <summary>
        /// 转入仓库名称
        /// </summary>
        public string d_branch_name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? real_qty { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? sub_amt { get; set; }

       
    }
}
