/*
 * Carries one row of the store and item-class sales profit report; each property name matches a
 * column alias of the report SQL, and the quantity, amount and rate columns are nullable decimals.
 */
using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 销售利润分析表（按客户+分类）
    /// </summary>
    public class RptProfitAnalysisTotalClassDTO : BaseReportDTO
    {
        public string branch_clsno { set; get; }
        public string branch_clsname { set; get; }
        public string branch_no { set; get; }
        public string branch_name { set; get; }
        public string item_clsno { set; get; }
        public string item_clsname { set; get; }
        public string sale_way { set; get; }
        public decimal? so_qty { set; get; }
        public decimal? so_amt { set; get; }
        public decimal? avg_cost_amt { set; get; }
        public decimal? avg_profit_amt { set; get; }
        public decimal? profit_rate { set; get; }
    }
}
