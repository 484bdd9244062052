using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row of the per-store profit report. The field names must match the column aliases in the
    /// SQL so that values bind.
    /// </summary>
    public class RptProfitAnalysisBranchDTO : BaseReportDTO
    {
        /// <summary>
        /// 分公司编码
        /// </summary>
        public string branch_clsno { get; set; }

        /// <summary>
        /// 分公司名称
        /// </summary>
        public string branch_clsname { get; set; }

        /// <summary>
        /// 店铺编码
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 商品进销存倾像
        /// </summary>
        public string sale_way { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? so_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? so_amt { get; set; }

        /// <summary>
        /// 平均成本金额
        /// </summary>
        public decimal? avg_cost_amt { get; set; }

        /// <summary>
        /// 平均毛利额
        /// </summary>
        public decimal? avg_profit_amt { get; set; }

        /// <summary>
        /// 平均毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }


    }
}
