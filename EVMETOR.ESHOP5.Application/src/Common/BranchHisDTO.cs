namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 历史分店
    /// </summary>
    public class BranchHisDTO
    {
        /// <summary>
        /// 分店编号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 分店名称
        /// </summary>
        public string name { get; set; }
    }
}
