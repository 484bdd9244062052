using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// Item-level row for a purchase order. Property names are the column names the data is bound
    /// by.
    /// </summary>
    public class RptPurOrderItemMDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 商品编码
        /// </summary>
        public string item_no { get; set; }

        /// <summary>
        /// 商品名称
        /// </summary>
        public string item_name { get; set; }

        /// <summary>
        /// 实际数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 含税金额
        /// </summary>
        public decimal? sub_amt { get; set; }

        /// <summary>
        /// 下单数量
        /// </summary>
        public decimal? order_qty { get; set; }

        /// <summary>
        /// 未进数量（已下数量-已进数量）
        /// </summary>
        public decimal? unreal_qty { get; set; }

    }
}
