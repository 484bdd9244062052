using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Domain;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// One brand row of the sales analysis. Property names must equal the result column names.
    /// </summary>
    public class RptSaleAnalysisForBrandDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 品牌编号
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 品牌名称
        /// </summary>
        public string item_brandname { get; set; }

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
    }
}
