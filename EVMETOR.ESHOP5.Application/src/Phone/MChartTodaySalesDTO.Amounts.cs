using EVMETOR.ESHOP5.Application.Core;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 图表-实时销售
    /// </summary>
    public partial class MChartTodaySalesDTO : BasePhoneReportDTO
    {

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_amt { get; set; }

        /// <summary>
        /// 就餐金额
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 储值卡充值金额
        /// </summary>
        public decimal? czcz_amt { get; set; }

        /// <summary>
        /// 项目卡充值金额
        /// </summary>
        public decimal? xmcz_amt { get; set; }

        /// <summary>
        /// 钱包充值金额
        /// </summary>
        public decimal? qb_amt { get; set; }

        /// <summary>
        /// 积餐充值金额
        /// </summary>
        public decimal? jc_amt { get; set; }
    }
}
