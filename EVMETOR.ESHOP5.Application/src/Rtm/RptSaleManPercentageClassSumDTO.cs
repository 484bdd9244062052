using EVMETOR.ESHOP5.Domain.Core;

namespace EVMETOR.ESHOP5.Application.Rtm
{
    /// <summary>
    /// 返回报表数据对象
    /// </summary>
    public class RptSaleManPercentageClassSumDTO : Core.BaseReportDTO
    {
        /// <summary>
        /// 门店编码
        /// </summary>
        public string branch_no { get; set; }
        /// <summary>
        /// 门店名称
        /// </summary>
        public string branch_name { get; set; }
        /// <summary>
        /// 业务员编号
        /// </summary>
        public string sale_man { get; set; }
        /// <summary>
        /// 业务员名称
        /// </summary>
        public string sale_name { get; set; }
        /// <summary>
        /// 类型编码
        /// </summary>
        public string item_clsno { get; set; }
        /// <summary>
        /// 类型名称
        /// </summary>
        public string item_clsname { get; set; }
        /// <summary>
        /// 销售数量
        /// </summary>
        public decimal? sale_qty { get; set; }
        /// <summary>
        /// 销售金额
        /// </summary>
        public decimal? sale_money { get; set; }
        /// <summary>
        /// 提点金额
        /// </summary>
        public decimal? dpfm_amt { get; set; }
        /// <summary>
        /// 占百比
        /// </summary>
        public decimal? rate { get; set; }
        /// <summary>
        ///  毛利额
        /// </summary>
        public decimal? profit_amt { get; set; }
        /// <summary>
        /// 毛利率
        /// </summary>
        public decimal? profit_rate { get; set; }
        /// <summary>
        /// 送货数量
        /// </summary>
        public decimal? send_qty { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>
        public decimal? return_qty { get; set; }
        /// <summary>
        /// 扣点数量
        /// </summary>
        public decimal? deduct_qty { get; set; }
        /// <summary>
        /// 未达标扣点金额
        /// </summary>
        public decimal? break_amt { get; set; }
    }
}
