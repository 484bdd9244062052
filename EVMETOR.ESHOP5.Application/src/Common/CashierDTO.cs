namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 收银机数据传输类
    /// </summary>
    public class CashierDTO
    {
        /// <summary>
        /// 收银机ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 收银机名称
        /// </summary>
        public string name { get; set; }
    }
}
