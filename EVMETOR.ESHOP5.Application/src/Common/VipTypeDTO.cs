namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 会员类型
    /// </summary>
    public class VipTypeDTO
    {

        /// <summary>
        /// 会员类型
        /// </summary>
        public string id { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
