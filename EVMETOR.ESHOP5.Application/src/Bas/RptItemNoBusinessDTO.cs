/*
 * One supplier row of the no-business report. sale_way and check_out_flag hold CASE display text,
 * and checkout day and date arrive as 0, never null.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Bas
{
    public class RptItemNoBusinessDTO : BaseReportDTO
    {

        public string supcust_no { get; set; }
        public string sup_name { get; set; }
        public string sub_no { get; set; }
        public int? po_cycle { get; set; }
        public string sale_way { get; set; }
        public string oper_name { get; set; }
        public string check_out_flag { get; set; }
        public decimal? check_out_day { get; set; }
        public decimal? check_out_date { get; set; }

    }
}
