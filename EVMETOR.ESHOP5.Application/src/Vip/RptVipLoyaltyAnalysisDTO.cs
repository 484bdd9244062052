using Newtonsoft.Json;
using EVMETOR.ESHOP5.Application.Core;
using EVMETOR.ESHOP5.Common;

namespace EVMETOR.ESHOP5.Application.Vip
{
    /// <summary>
    /// 会员日常忠诚度统计表 dto
    /// </summary>
    public class RptVipLoyaltyAnalysisDTO : BaseReportDTO
    {
        /// <summary>
        /// 年限
        /// </summary>
        public string vip_temptype { get; set; }
        /// <summary>
        /// 会员数量
        /// </summary>
        public int? vip_qty { get; set; }
        /// <summary>
        /// 消费次数
        /// </summary>
        public int? sale_count { get; set; }
        /// <summary>
        /// 消费金额
        /// </summary>
        public decimal? sale_amt { get; set; }
        /// <summary>
        /// 消费毛利
        /// </summary>
        public decimal? sale_profit { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 占销售额百分比
        /// </summary>
        public decimal? amt_rate { get; set; }
 
    }
}
