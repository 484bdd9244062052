/*
 * Holds one row of the wholesale summary query: sheet number, customer name, work date as
 * yyyy-MM-dd text, and nullable net quantity and amount.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 商品批发汇总查询DTO
    /// </summary>
    public class RptWholesaleItemClsQuerySheetSummaryMDTO : BasePhoneReportDTO
    {
        public string sheet_no { get; set; }
        public string supcust_name { get; set; }
        public string work_date { get; set; }
        public decimal? real_qty { get; set; }
        public decimal? sub_amt { get; set; }
    }
}
