using EVMETOR.ESHOP5.Application.Core;
using System.ComponentModel.DataAnnotations;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One row of the brand profit report. The property names must match the SQL column aliases so
    /// that values map.
    /// </summary>
    public class RptProfitAnalysisBrandDTO : BaseReportDTO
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
        /// 商品品牌
        /// </summary>
        public string item_brand { get; set; }

        /// <summary>
        /// 商品品牌名称
        /// </summary>
        public string item_brandname { get; set; }

        /// <summary>
        /// 进销存倾向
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
