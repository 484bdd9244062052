/*
 * Row shape for the member RFM list, filled by column name. The three flags and vip_type hold raw
 * codes until export rewrites them as arrows and labels.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    public class RptVipRFMAnalysisVipDTO:BaseReportDTO
    {
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string mobile { get; set; }
        public string vip_sex { get; set; }
        public string r_flag { get; set; }
        public string f_flag { get; set; }
        public string m_flag { get; set; }
        public string vip_type { get; set; }
    }
}
