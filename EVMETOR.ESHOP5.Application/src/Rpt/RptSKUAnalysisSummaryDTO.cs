/*
 * Holds one row of the single-item sales analysis summary report: item identity and class, then
 * quantity/amount pairs for stock, sales and income, plus branch, color and size fields for
 * display.
 */
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Common.Attributes;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 单品销售分析汇总表
    /// </summary>
    public class RptSKUAnalysisSummaryDTO : BaseReportDTO
    {
        public string item_no { get; set; }
        public string item_barcode { get; set; }
        public string item_name { get; set; }
        public string item_clsno { get; set; }
        public string item_clsname { get; set; }
        /// <summary>
        /// These quantities and amounts are nullable, so a row can carry no value instead of zero.
        /// </summary>
        public decimal? stock_qty { get; set; }
        public decimal? stock_amt { get; set; }
        public decimal? sale_qty { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? income_qty { get; set; }
        public decimal? income_amt { get; set; }

        #region 界面非实体属性
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        public string color_id { get; set; }

        public string size_id { get; set; }

        /// <summary>
        /// 颜色
        /// </summary>
        public string color_name { get; set; }

        /// <summary>
        /// 尺码
        /// </summary>
        public string size_name { get; set; }
        #endregion
    }
}
