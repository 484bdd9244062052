namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 柜台数据传输类
    /// </summary>
    public class ItemCounterDTO
    {
        /// <summary>
        /// 柜台ID
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 柜台名称
        /// </summary>
        public string name { get; set; }
    }
}
