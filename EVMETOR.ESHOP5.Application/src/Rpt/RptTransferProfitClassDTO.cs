namespace EVMETOR.ESHOP5.Application.Rpt
{
    using EVMETOR.ESHOP5.Application.Core;

    /// <summary>
    ///     配送让利-类别 DTO
    /// </summary>
    public class RptTransferProfitClassDTO : BaseReportDTO
    {
        /// <summary>
        /// 大类编码
        /// </summary>
        public string item_clsno { get; set; }

        /// <summary>
        /// 大类名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 原价金额
        /// </summary>
        public decimal? source_amt { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 让利金额
        /// </summary>
        public decimal? profit_amt { get; set; }
    }
}
