namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 送货人员数据传输类
    /// </summary>
    public class DeliveryStaffDTO
    {
        /// <summary>
        /// 送货人员ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 送货人员名称
        /// </summary>
        public string name { get; set; }
    }
}
