using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// One report row. Property names equal the query's column aliases; sale_man holds sale_id, and
    /// dpfm_amt holds the deducted amount. profit_amt and profit_rate stay null when the profit
    /// setting is off. rate is dpfm_amt / sale_money, and 0 when sale_money is 0.
    /// </summary>
    public class RptSaleManPercentageItemDetailDTO : BaseReportDTO
    {
        /// <summary>
        /// 门店号
        /// </summary>
        public string branch_no { get; set; }

        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 业务员
        /// </summary>
        public string sale_man { get; set; }

        /// <summary>
        /// 业务员姓名
        /// </summary>
        public string sale_name { get; set; }

        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }

        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }

        /// <summary>
        /// 兑付金
        /// </summary>
        public decimal? dpfm_amt { get; set; }

        /// <summary>
        /// 兑付比例
        /// </summary>
        public decimal? rate { get; set; }

        /// <summary>
        /// 毛利
        /// </summary>
        public decimal? profit_amt { get; set; }

        /// <summary>
        /// 毛利百分比
        /// </summary>
        public decimal? profit_rate { get; set; }

        /// <summary>
        /// 赠送数量
        /// </summary>
        public decimal? send_qty { get; set; }

        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 兑付数量
        /// </summary>
        public decimal? deduct_qty { get; set; }
        /// <summary>
        /// 残结金额
        /// </summary>
        public decimal? break_amt { get; set; }

        public RptSaleManPercentageItemDetailDTO()
            : base()
        {
             
        }
    }
}
