namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 单据状态（收货、发货）
    /// </summary>
    public class OrderStatusDTO
    {
        /// <summary>
        /// 状态编号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 状态名称
        /// </summary>
        public string name { get; set; }
    }
}
