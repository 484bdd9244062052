using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 业务员目标达成分析传输类
    /// </summary> 
    public class MRptSaleManPlanAnalysissDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// These three properties match the columns selected from t_vip_saleman_deduct_result.
        /// </summary>
        public string deduct_no { get; set; }
        /// <summary>
        /// 目标达成
        /// </summary>
        public decimal? end_goal { get; set; }
        /// <summary>
        /// 奖励提成金额
        /// </summary>
        public decimal? deduct_num { get; set; }
    }
}
