using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Entity;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 类型统计门店销售库存分析表DTO
    /// </summary>
    public class RptSalesAndStockAnalysisClassDTO : RptSalelessnessAnalysisClassDTO
    {
        /// <summary>
        /// 虚拟仓库编号
        /// </summary>
        public string wh_no { get; set; }
        /// <summary>
        /// 虚拟仓库名称
        /// </summary>
        public string wh_name { get; set; }
    }

}
