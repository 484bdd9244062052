using EVMETOR.ESHOP5.Application.Core;

namespace EVMETOR.ESHOP5.Application
{
    /// <summary>
    /// vip标签y调用
    /// </summary>
    public class ItemShowGroupYDTO : BaseEntityDTO
    {
        /// <summary>
        /// 标签ID
        /// </summary>
        public decimal group_id { get; set; }

        /// <summary>
        /// 标签名称
        /// </summary>
        public string group_name { get; set; }

        /// <summary>
        /// 标签图片
        /// </summary>
        public string group_picture { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string memo { get; set; }
    }
}
