namespace EVMETOR.ESHOP5.Application.Common
{
    /// <summary>
    /// 会员信息
    /// </summary>
    public class VipInfoDTO
    {
        /// <summary>
        /// 会员卡号
        /// </summary>
        public string id { get; set; }

        /// <summary>
        /// 会员名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 卡面号
        /// </summary>
        public string card_no { get; set; }

        /// <summary>
        /// 电话
        /// </summary>
        public string tel { get; set; }
    }
}
