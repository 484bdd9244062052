using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// One category row of the sales analysis. Property names must equal the result column names.
    /// </summary>
    public class RptSaleAnalysisForBigClassDTO: BasePhoneReportDTO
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
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 销毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
    }
}
