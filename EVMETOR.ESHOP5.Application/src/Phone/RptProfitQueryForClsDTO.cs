using System;
namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// profit_rate is a fraction: profit 25 on sales 100 gives 0.25, and no sales gives 0.
    /// </summary>
    public class RptProfitQueryForClsDTO : EVMETOR.ESHOP5.Application.Core.BasePhoneReportDTO
    {
        /// <summary>
        /// 商品类型名称
        /// </summary>
        public string item_clsname { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public Nullable<decimal> so_qty { get; set; }

        /// <summary>
        /// 销售额
        /// </summary>
        public Nullable<decimal> so_amt { get; set; }

        /// <summary>
        /// 平均成本额
        /// </summary>
        public Nullable<decimal> avg_cost_amt { get; set; }

        /// <summary>
        /// 平均毛利额
        /// </summary>
        public Nullable<decimal> avg_profit_amt { get; set; }

        /// <summary>
        /// 平均毛利率
        /// </summary>
        public Nullable<decimal> profit_rate { get; set; }
    }
}
