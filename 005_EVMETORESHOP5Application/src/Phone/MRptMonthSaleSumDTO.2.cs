using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 门店销售汇总传输类
    /// </summary> 
    public class MRptMonthSaleSumDTO : BasePhoneReportDTO
    {
        public string branch_name { get; set; }
        public decimal? sale_cnt { get; set; }
        public decimal? sale_amt { get; set; }
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// Kept as a string, so the date text is shown as the query returns it.
        /// </summary>
        public string oper_date { get; set; }

    }
}
