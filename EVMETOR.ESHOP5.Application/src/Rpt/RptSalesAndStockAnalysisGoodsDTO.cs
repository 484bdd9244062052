using EVMETOR.ESHOP5.Application.Core;
using System;

namespace EVMETOR.ESHOP5.Application.Rpt
{
    /// <summary>
    /// 商品统计门店销售与库存表DTO
    /// </summary>
    public class RptSalesAndStockAnalysisGoodsDTO : RptSalelessnessAnalysisDTO
    {
        /// <summary>
        /// 虚拟仓库编号
        /// </summary>
        public string wh_no { get; set; }
        /// <summary>
        /// 虚拟仓库名称
        /// </summary>
        public string wh_name { get; set; }
        /// <summary>
        /// 最新登记时间
        /// </summary>
        public DateTime? newprod_tiem { get; set; }
    }

}
