namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 店铺基本信息
    /// </summary>
    public class BranchInfoDTO
    {
        /// <summary>
        /// 店铺编号
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 店铺名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 店铺联系人
        /// </summary>
        public string Contact { get; set; }

        /// <summary>
        /// 联系电话
        /// </summary>
        public string ContactPhone { get; set; }

        /// <summary>
        /// 店铺地址
        /// </summary>
        public string BranchAddress { get; set; }
    }
}
