using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
        /// <summary>
    /// 当日销售金额查询DTO
    /// </summary>
    public class RptSalesAmountOfToDayQueryDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 交易日期
        /// </summary>
        public string oper_date { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 日销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 日销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 增长率
        /// </summary>
        public decimal? growth_rate { get; set; }
    }
}
