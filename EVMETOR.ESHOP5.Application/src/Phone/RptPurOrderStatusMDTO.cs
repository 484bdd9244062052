using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application.Phone
{
    /// <summary>
    /// One row of the purchase order status report. Property names must match the column aliases in
    /// the SQL.
    /// </summary>
    public class RptPurOrderStatusMDTO: BasePhoneReportDTO
    {
        /// <summary>
        /// 收货店名
        /// </summary>
        public string branch_name { get; set; }

        /// <summary>
        /// 订货单号
        /// </summary>
        public string sheet_no { get; set; }

        /// <summary>
        /// 供应商
        /// </summary>
        public string supcust_name { get; set; }

        /// <summary>
        /// 订货单状态
        /// </summary>
        public string order_status { get; set; }

        /// <summary>
        /// 采购订单数量
        /// </summary>
        public decimal? real_qty { get; set; }

        /// <summary>
        /// 采购订单金额
        /// </summary>
        public decimal? sub_amt { get; set; }

    }
}
