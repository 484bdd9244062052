namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 销售付款方式实体
    /// </summary>
    public class SalePayWayDTO
    {
        /// <summary>
        /// id
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
    }
}
