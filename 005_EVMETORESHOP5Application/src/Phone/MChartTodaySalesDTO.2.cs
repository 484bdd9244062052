using EVMETOR.ESHOP5.Application.Core;
using Evmetor.Common;
using Evmetor.Common.DTO;
using Newtonsoft.Json.Linq;
using EVMETOR.ESHOP5.Domain.Base.Contract;
using EVMETOR.ESHOP5.Domain.Report.Contract;
using EVMETOR.ESHOP5.Common;
using EVMETOR.ESHOP5.Domain.Admin.Contract;
using EVMETOR.ESHOP5.Domain.Admin.Service;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// 图表-实时销售
    /// </summary>
    public class MChartTodaySalesDTO : BasePhoneReportDTO
    {
        /// <summary>
        /// 合计金额
        /// </summary>
        public decimal? sum_amt
        {
            get
            {
                // Each null part counts as zero, so sum_amt is never null, even when every part is
                // null. Example: sale_amt 100, profit_amt null and czcz_amt 50 give 150.
                // profit_amt is part of the total here.
                return (this.sale_amt ?? 0)
                    + (this.profit_amt ?? 0)
                    + (this.czcz_amt ?? 0)
                    + (this.xmcz_amt ?? 0)
                    + (this.qb_amt ?? 0)
                    + (this.jc_amt ?? 0);
            }
        }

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
