/*
 * One row of the daily reconciliation report; property names match the query's column aliases, and
 * oper_date holds the yyyy-mm-dd text the query produces, not a DateTime.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    public class RptJKRecordCDDetailDTO: BaseReportDTO
    {
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string casher_id { set; get; }
        public string casher_name { set; get; }
        public string oper_date { set; get; }
        public string pay_name { set; get; }
        public decimal? pay_amount { set; get; }
        public decimal? sale_amount { set; get; }
        public decimal? payin_amount { set; get; }
        public decimal? c_diff { set; get; }       
    }
}
