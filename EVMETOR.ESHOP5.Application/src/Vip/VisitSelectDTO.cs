/*
 * Holds one listing row, with property names matching the aliases of the visit query.
 * satisfaction_degree_1 to satisfaction_degree_7 carry the text rating for questions one to seven,
 * or null when that character is missing or outside 1 to 4.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 满意度回访查询DTO
    /// </summary>
    public class VisitSelectDTO : BaseReportDTO
    {
        public string branch_no { get; set; }
        public string branch_name { get; set; }
        public string visit_date { get; set; }
        public string visit_type { get; set; }
        public string visit_subject { get; set; }
        public string card_id { get; set; }
        public string vip_name { get; set; }
        public string satisfaction_degree_1 { get; set; }
        public string satisfaction_degree_2 { get; set; }
        public string satisfaction_degree_3 { get; set; }
        public string satisfaction_degree_4 { get; set; }
        public string satisfaction_degree_5 { get; set; }
        public string satisfaction_degree_6 { get; set; }
        public string satisfaction_degree_7 { get; set; }
    }
}
