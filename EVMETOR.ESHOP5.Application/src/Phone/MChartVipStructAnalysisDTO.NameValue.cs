using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 会员结构分析
    /// </summary>
    public class MChartVipStructAnalysisDTO : BaseChartDTO
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public int value { get; set; }
    }
}
